/*
 * Formats connection totals into one localized status line: the connection count, plus
 * per-connection averages of time, incoming data and outgoing data.
 */
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Stats;
using NetLimiter.Service;
using System.Text;

namespace NLClientApp.Stats
{
    public class StatsCnnTotals
    {
        private ulong _cnnNum;
        private ulong _cnnTime;
        private ulong _dataIn;
        private ulong _dataOut;
        private ulong _dataInOH;
        private ulong _dataOutOH;
        public StatsCnnTotals(ulong cnnNum, ulong cnnTime, ulong dataIn, ulong dataOut, ulong dataInOH, ulong dataOutOH)
        {
            _cnnNum = cnnNum;
            _cnnTime = cnnTime;
            _dataIn = dataIn;
            _dataOut = dataOut;
            _dataInOH = dataInOH;
            _dataOutOH = dataOutOH;
        }
        public string Text
        {
            get
            {
                // Each average divides by the connection count, so a zero count prints N/A
                // instead. Time uses integer division, so 10 s over 3 connections shows 3 s. Data
                // is bytes divided by count times 1024, so 3072 bytes on one connection gives 3.00
                // kB.
                return LangExtension.GetString("StatsBarCnnNumColon") + " " + _cnnNum + "   " +
                       LangExtension.GetString("StatsBarAvgCnnTimeColon") + " " + (_cnnNum > 0 ? (_cnnTime / _cnnNum).ToString() + " s" : "N/A") + "   " +
                       LangExtension.GetString("StatsBarAvgDataInPerCnnColon") + " " + (_cnnNum > 0 ? ((double)_dataIn / (_cnnNum * 1024)).ToString("0.00") + " kB" : "N/A") + "   " +
                       LangExtension.GetString("StatsBarAvgDataOutPerCnnColon") + " " + (_cnnNum > 0 ? ((double)_dataOut / (_cnnNum * 1024)).ToString("0.00") + " kB" : "N/A");
            }
        }
    }
}
