namespace NLClientApp.TrafficChart2
{
	/// <summary>
	/// グラフスタイルタイプ
	/// </summary>
	public enum ChartStyleType
	{
		/// <summary>
		/// Line
		/// </summary>
		Line,
		/// <summary>
		/// Column
		/// </summary>
		Column,
		/// <summary>
		/// Spline
		/// </summary>
		Spline,
		/// <summary>
		/// ColumnStacked
		/// </summary>
		ColumnStacked,
	}

	/// <summary>
	/// 時間間隔タイプ : 20秒、1分、5分、10分、20分
	/// </summary>
	public enum ChartTimePeriodType
	{
		/// <summary>
		/// Members are in ascending span order with implicit values 0 to 4, so reordering changes
		/// any stored or compared integer value.
		/// </summary>
		sec20,
		min1,
		min5,
		min10,
		min20
	}
}
