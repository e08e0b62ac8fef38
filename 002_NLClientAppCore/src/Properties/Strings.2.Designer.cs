namespace NLClientApp.Core.Properties {
    public partial class Strings {
        
        public static string CnnLogCmdShowAppInfo {
            get {
                return ResourceManager.GetString("CnnLogCmdShowAppInfo", resourceCulture);
            }
        }
        
        public static string CnnLogCmdShowFilter {
            get {
                return ResourceManager.GetString("CnnLogCmdShowFilter", resourceCulture);
            }
        }
        
        public static string CnnLogCmdShowRule {
            get {
                return ResourceManager.GetString("CnnLogCmdShowRule", resourceCulture);
            }
        }
        
        public static string CnnLogCnnDurationColon {
            get {
                return ResourceManager.GetString("CnnLogCnnDurationColon", resourceCulture);
            }
        }
        
        public static string CnnLogExportWndTitle {
            get {
                return ResourceManager.GetString("CnnLogExportWndTitle", resourceCulture);
            }
        }
        
        public static string CnnLogFilterCBItemLessOrEqualTo {
            get {
                return ResourceManager.GetString("CnnLogFilterCBItemLessOrEqualTo", resourceCulture);
            }
        }
        
        public static string CnnLogFilterCBItemMoreThan {
            get {
                return ResourceManager.GetString("CnnLogFilterCBItemMoreThan", resourceCulture);
            }
        }
        
        public static string CnnLogFilterColon {
            get {
                return ResourceManager.GetString("CnnLogFilterColon", resourceCulture);
            }
        }
        
        public static string CnnLogHdrAppName {
            get {
                return ResourceManager.GetString("CnnLogHdrAppName", resourceCulture);
            }
        }
        
        public static string CnnLogHdrAppNameTT {
            get {
                return ResourceManager.GetString("CnnLogHdrAppNameTT", resourceCulture);
            }
        }
        
        public static string CnnLogHdrCnn {
            get {
                return ResourceManager.GetString("CnnLogHdrCnn", resourceCulture);
            }
        }
        
        public static string CnnLogHdrCnnTT {
            get {
                return ResourceManager.GetString("CnnLogHdrCnnTT", resourceCulture);
            }
        }
        
        public static string CnnLogHdrDetails {
            get {
                return ResourceManager.GetString("CnnLogHdrDetails", resourceCulture);
            }
        }
        
        public static string CnnLogHdrDetailsTT {
            get {
                return ResourceManager.GetString("CnnLogHdrDetailsTT", resourceCulture);
            }
        }
        
        public static string CnnLogHdrEvent {
            get {
                return ResourceManager.GetString("CnnLogHdrEvent", resourceCulture);
            }
        }
        
        public static string CnnLogHdrEventTT {
            get {
                return ResourceManager.GetString("CnnLogHdrEventTT", resourceCulture);
            }
        }
        
        public static string CnnLogHdrLocalAddress {
            get {
                return ResourceManager.GetString("CnnLogHdrLocalAddress", resourceCulture);
            }
        }
        
        public static string CnnLogHdrLocalAddressTT {
            get {
                return ResourceManager.GetString("CnnLogHdrLocalAddressTT", resourceCulture);
            }
        }
        
        public static string CnnLogHdrRemoteAddress {
            get {
                return ResourceManager.GetString("CnnLogHdrRemoteAddress", resourceCulture);
            }
        }
        
        public static string CnnLogHdrRemoteAddressTT {
            get {
                return ResourceManager.GetString("CnnLogHdrRemoteAddressTT", resourceCulture);
            }
        }
        
        public static string CnnLogHdrTime {
            get {
                return ResourceManager.GetString("CnnLogHdrTime", resourceCulture);
            }
        }
        
        public static string CnnLogHdrTimeTT {
            get {
                return ResourceManager.GetString("CnnLogHdrTimeTT", resourceCulture);
            }
        }
        
        public static string CnnLogIPsFrom {
            get {
                return ResourceManager.GetString("CnnLogIPsFrom", resourceCulture);
            }
        }
        
        public static string CnnLogIPsOn {
            get {
                return ResourceManager.GetString("CnnLogIPsOn", resourceCulture);
            }
        }
        
        public static string CnnLogIPsOnFrom {
            get {
                return ResourceManager.GetString("CnnLogIPsOnFrom", resourceCulture);
            }
        }
        
        public static string CnnLogIPsToFrom {
            get {
                return ResourceManager.GetString("CnnLogIPsToFrom", resourceCulture);
            }
        }
        
        public static string CnnLogLabelAction {
            get {
                return ResourceManager.GetString("CnnLogLabelAction", resourceCulture);
            }
        }
        
        public static string CnnLogLabelFilter {
            get {
                return ResourceManager.GetString("CnnLogLabelFilter", resourceCulture);
            }
        }
        
        public static string CnnLogLabelType {
            get {
                return ResourceManager.GetString("CnnLogLabelType", resourceCulture);
            }
        }
        
        public static string CnnLogMsgManualModeInfo {
            get {
                return ResourceManager.GetString("CnnLogMsgManualModeInfo", resourceCulture);
            }
        }
        
        public static string CnnLogMsgNoData {
            get {
                return ResourceManager.GetString("CnnLogMsgNoData", resourceCulture);
            }
        }
        
        public static string CnnLogRuleColon {
            get {
                return ResourceManager.GetString("CnnLogRuleColon", resourceCulture);
            }
        }
        
        public static string CnnLogTypeAccept {
            get {
                return ResourceManager.GetString("CnnLogTypeAccept", resourceCulture);
            }
        }
        
        public static string CnnLogTypeAll {
            get {
                return ResourceManager.GetString("CnnLogTypeAll", resourceCulture);
            }
        }
        
        public static string CnnLogTypeClosed {
            get {
                return ResourceManager.GetString("CnnLogTypeClosed", resourceCulture);
            }
        }
        
        public static string CnnLogTypeCnn {
            get {
                return ResourceManager.GetString("CnnLogTypeCnn", resourceCulture);
            }
        }
        
        public static string CnnLogTypeListen {
            get {
                return ResourceManager.GetString("CnnLogTypeListen", resourceCulture);
            }
        }
        
        public static string ConnectionTypeForward {
            get {
                return ResourceManager.GetString("ConnectionTypeForward", resourceCulture);
            }
        }
        
        public static string ConnectionTypeIncoming {
            get {
                return ResourceManager.GetString("ConnectionTypeIncoming", resourceCulture);
            }
        }
        
        public static string ConnectionTypeListen {
            get {
                return ResourceManager.GetString("ConnectionTypeListen", resourceCulture);
            }
        }
        
        public static string ConnectionTypeOutgoing {
            get {
                return ResourceManager.GetString("ConnectionTypeOutgoing", resourceCulture);
            }
        }
        
        public static string CtxMenuAddRule {
            get {
                return ResourceManager.GetString("CtxMenuAddRule", resourceCulture);
            }
        }
        
        public static string CtxMenuAddRuleDesc {
            get {
                return ResourceManager.GetString("CtxMenuAddRuleDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuCollapse {
            get {
                return ResourceManager.GetString("CtxMenuCollapse", resourceCulture);
            }
        }
        
        public static string CtxMenuCollapseChildren {
            get {
                return ResourceManager.GetString("CtxMenuCollapseChildren", resourceCulture);
            }
        }
        
        public static string CtxMenuCreateAppIdAddressFilter {
            get {
                return ResourceManager.GetString("CtxMenuCreateAppIdAddressFilter", resourceCulture);
            }
        }
        
        public static string CtxMenuCreateAppIdFilter {
            get {
                return ResourceManager.GetString("CtxMenuCreateAppIdFilter", resourceCulture);
            }
        }
        
        public static string CtxMenuCreateAppPathAddressFilter {
            get {
                return ResourceManager.GetString("CtxMenuCreateAppPathAddressFilter", resourceCulture);
            }
        }
        
        public static string CtxMenuCreateAppPathFilter {
            get {
                return ResourceManager.GetString("CtxMenuCreateAppPathFilter", resourceCulture);
            }
        }
        
        public static string CtxMenuCreateFilter {
            get {
                return ResourceManager.GetString("CtxMenuCreateFilter", resourceCulture);
            }
        }
        
        public static string CtxMenuDeleteApp {
            get {
                return ResourceManager.GetString("CtxMenuDeleteApp", resourceCulture);
            }
        }
        
        public static string CtxMenuDeleteApps {
            get {
                return ResourceManager.GetString("CtxMenuDeleteApps", resourceCulture);
            }
        }
        
        public static string CtxMenuDeleteFilter {
            get {
                return ResourceManager.GetString("CtxMenuDeleteFilter", resourceCulture);
            }
        }
        
        public static string CtxMenuDeleteFilters {
            get {
                return ResourceManager.GetString("CtxMenuDeleteFilters", resourceCulture);
            }
        }
        
        public static string CtxMenuDeleteRule {
            get {
                return ResourceManager.GetString("CtxMenuDeleteRule", resourceCulture);
            }
        }
        
        public static string CtxMenuDeleteRules {
            get {
                return ResourceManager.GetString("CtxMenuDeleteRules", resourceCulture);
            }
        }
        
        public static string CtxMenuDeleteRulesDesc {
            get {
                return ResourceManager.GetString("CtxMenuDeleteRulesDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuDisableRule {
            get {
                return ResourceManager.GetString("CtxMenuDisableRule", resourceCulture);
            }
        }
        
        public static string CtxMenuDisableRules {
            get {
                return ResourceManager.GetString("CtxMenuDisableRules", resourceCulture);
            }
        }
        
        public static string CtxMenuEditFilter {
            get {
                return ResourceManager.GetString("CtxMenuEditFilter", resourceCulture);
            }
        }
        
        public static string CtxMenuEditFilterDesc {
            get {
                return ResourceManager.GetString("CtxMenuEditFilterDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuEditRule {
            get {
                return ResourceManager.GetString("CtxMenuEditRule", resourceCulture);
            }
        }
        
        public static string CtxMenuEditRuleDesc {
            get {
                return ResourceManager.GetString("CtxMenuEditRuleDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuEditRuleHotKey {
            get {
                return ResourceManager.GetString("CtxMenuEditRuleHotKey", resourceCulture);
            }
        }
        
        public static string CtxMenuEditTags {
            get {
                return ResourceManager.GetString("CtxMenuEditTags", resourceCulture);
            }
        }
        
        public static string CtxMenuEnableRule {
            get {
                return ResourceManager.GetString("CtxMenuEnableRule", resourceCulture);
            }
        }
        
        public static string CtxMenuEnableRules {
            get {
                return ResourceManager.GetString("CtxMenuEnableRules", resourceCulture);
            }
        }
        
        public static string CtxMenuExpand {
            get {
                return ResourceManager.GetString("CtxMenuExpand", resourceCulture);
            }
        }
        
        public static string CtxMenuInitQuotaFromStats {
            get {
                return ResourceManager.GetString("CtxMenuInitQuotaFromStats", resourceCulture);
            }
        }
        
        public static string CtxMenuInitQuotasFromStats {
            get {
                return ResourceManager.GetString("CtxMenuInitQuotasFromStats", resourceCulture);
            }
        }
        
        public static string CtxMenuKillConnection {
            get {
                return ResourceManager.GetString("CtxMenuKillConnection", resourceCulture);
            }
        }
        
        public static string CtxMenuKillConnections {
            get {
                return ResourceManager.GetString("CtxMenuKillConnections", resourceCulture);
            }
        }
        
        public static string CtxMenuOpenFolder {
            get {
                return ResourceManager.GetString("CtxMenuOpenFolder", resourceCulture);
            }
        }
        
        public static string CtxMenuOpenFolderDesc {
            get {
                return ResourceManager.GetString("CtxMenuOpenFolderDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuResetQuotaRule {
            get {
                return ResourceManager.GetString("CtxMenuResetQuotaRule", resourceCulture);
            }
        }
        
        public static string CtxMenuResetQuotaRules {
            get {
                return ResourceManager.GetString("CtxMenuResetQuotaRules", resourceCulture);
            }
        }
        
        public static string CtxMenuShowCnnHist {
            get {
                return ResourceManager.GetString("CtxMenuShowCnnHist", resourceCulture);
            }
        }
        
        public static string CtxMenuShowCnnHistDesc {
            get {
                return ResourceManager.GetString("CtxMenuShowCnnHistDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuShowCnnInfo {
            get {
                return ResourceManager.GetString("CtxMenuShowCnnInfo", resourceCulture);
            }
        }
        
        public static string CtxMenuShowFilterInfo {
            get {
                return ResourceManager.GetString("CtxMenuShowFilterInfo", resourceCulture);
            }
        }
        
        public static string CtxMenuShowFilterInfoDesc {
            get {
                return ResourceManager.GetString("CtxMenuShowFilterInfoDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuShowInfo {
            get {
                return ResourceManager.GetString("CtxMenuShowInfo", resourceCulture);
            }
        }
        
        public static string CtxMenuShowInfoDesc {
            get {
                return ResourceManager.GetString("CtxMenuShowInfoDesc", resourceCulture);
            }
        }
        
        public static string CtxMenuShowQuotaStatus {
            get {
                return ResourceManager.GetString("CtxMenuShowQuotaStatus", resourceCulture);
            }
        }
        
        public static string CtxMenuShowTrafficStats {
            get {
                return ResourceManager.GetString("CtxMenuShowTrafficStats", resourceCulture);
            }
        }
        
        public static string CtxMenuShowTrafficStatsDesc {
            get {
                return ResourceManager.GetString("CtxMenuShowTrafficStatsDesc", resourceCulture);
            }
        }
        
        public static string CyanAccent {
            get {
                return ResourceManager.GetString("CyanAccent", resourceCulture);
            }
        }
        
        public static string DarkAccent {
            get {
                return ResourceManager.GetString("DarkAccent", resourceCulture);
            }
        }
        
        public static string DataFltBtnClear {
            get {
                return ResourceManager.GetString("DataFltBtnClear", resourceCulture);
            }
        }
        
        public static string DataFltBtnFilteredView {
            get {
                return ResourceManager.GetString("DataFltBtnFilteredView", resourceCulture);
            }
        }
        
        public static string DataFltViewIsFiltered {
            get {
                return ResourceManager.GetString("DataFltViewIsFiltered", resourceCulture);
            }
        }
        
        public static string DayOfWeekFriday {
            get {
                return ResourceManager.GetString("DayOfWeekFriday", resourceCulture);
            }
        }
        
        public static string DayOfWeekMonday {
            get {
                return ResourceManager.GetString("DayOfWeekMonday", resourceCulture);
            }
        }
        
        public static string DayOfWeekSaturday {
            get {
                return ResourceManager.GetString("DayOfWeekSaturday", resourceCulture);
            }
        }
        
        public static string DayOfWeekSunday {
            get {
                return ResourceManager.GetString("DayOfWeekSunday", resourceCulture);
            }
        }
        
        public static string DayOfWeekThursday {
            get {
                return ResourceManager.GetString("DayOfWeekThursday", resourceCulture);
            }
        }
        
        public static string DayOfWeekTuesday {
            get {
                return ResourceManager.GetString("DayOfWeekTuesday", resourceCulture);
            }
        }
        
        public static string DayOfWeekWednesday {
            get {
                return ResourceManager.GetString("DayOfWeekWednesday", resourceCulture);
            }
        }
        
        public static string DeepOrangeAccent {
            get {
                return ResourceManager.GetString("DeepOrangeAccent", resourceCulture);
            }
        }
        
        public static string DeepPurpleAccent {
            get {
                return ResourceManager.GetString("DeepPurpleAccent", resourceCulture);
            }
        }
        
        public static string ErrMsgMaxLimit {
            get {
                return ResourceManager.GetString("ErrMsgMaxLimit", resourceCulture);
            }
        }
        
        public static string ExceptionWndFatalErrorMessage {
            get {
                return ResourceManager.GetString("ExceptionWndFatalErrorMessage", resourceCulture);
            }
        }
        
        public static string ExceptionWndLetUsKnowMessage {
            get {
                return ResourceManager.GetString("ExceptionWndLetUsKnowMessage", resourceCulture);
            }
        }
        
        public static string ExceptionWndSystemLogMessage {
            get {
                return ResourceManager.GetString("ExceptionWndSystemLogMessage", resourceCulture);
            }
        }
        
        public static string ExceptionWndUnhandledExc {
            get {
                return ResourceManager.GetString("ExceptionWndUnhandledExc", resourceCulture);
            }
        }
        
        public static string FFAppIdEqualF {
            get {
                return ResourceManager.GetString("FFAppIdEqualF", resourceCulture);
            }
        }
        
        public static string FFAppIdEqualT {
            get {
                return ResourceManager.GetString("FFAppIdEqualT", resourceCulture);
            }
        }
        
        public static string FFConnectionNodeIdEqualsF {
            get {
                return ResourceManager.GetString("FFConnectionNodeIdEqualsF", resourceCulture);
            }
        }
        
        public static string FFConnectionNodeIdEqualsT {
            get {
                return ResourceManager.GetString("FFConnectionNodeIdEqualsT", resourceCulture);
            }
        }
        
        public static string FFDomainNameEqualF {
            get {
                return ResourceManager.GetString("FFDomainNameEqualF", resourceCulture);
            }
        }
        
        public static string FFDomainNameEqualT {
            get {
                return ResourceManager.GetString("FFDomainNameEqualT", resourceCulture);
            }
        }
        
        public static string FFIsForwardTrafficF {
            get {
                return ResourceManager.GetString("FFIsForwardTrafficF", resourceCulture);
            }
        }
        
        public static string FFIsForwardTrafficT {
            get {
                return ResourceManager.GetString("FFIsForwardTrafficT", resourceCulture);
            }
        }
        
        public static string FFIsInternetTrafficF {
            get {
                return ResourceManager.GetString("FFIsInternetTrafficF", resourceCulture);
            }
        }
        
        public static string FFIsInternetTrafficT {
            get {
                return ResourceManager.GetString("FFIsInternetTrafficT", resourceCulture);
            }
        }
        
        public static string FFIsLocalNetworkTrafficF {
            get {
                return ResourceManager.GetString("FFIsLocalNetworkTrafficF", resourceCulture);
            }
        }
        
        public static string FFIsLocalNetworkTrafficT {
            get {
                return ResourceManager.GetString("FFIsLocalNetworkTrafficT", resourceCulture);
            }
        }
        
        public static string FFIsLoopbackTrafficF {
            get {
                return ResourceManager.GetString("FFIsLoopbackTrafficF", resourceCulture);
            }
        }
        
        public static string FFIsLoopbackTrafficT {
            get {
                return ResourceManager.GetString("FFIsLoopbackTrafficT", resourceCulture);
            }
        }
        
        public static string FFLocalAddressInRangeF {
            get {
                return ResourceManager.GetString("FFLocalAddressInRangeF", resourceCulture);
            }
        }
        
        public static string FFLocalAddressInRangeT {
            get {
                return ResourceManager.GetString("FFLocalAddressInRangeT", resourceCulture);
            }
        }
        
        public static string FFLocalPortInRangeF {
            get {
                return ResourceManager.GetString("FFLocalPortInRangeF", resourceCulture);
            }
        }
        
        public static string FFLocalPortInRangeT {
            get {
                return ResourceManager.GetString("FFLocalPortInRangeT", resourceCulture);
            }
        }
        
        public static string FFNetworkIxEqualsF {
            get {
                return ResourceManager.GetString("FFNetworkIxEqualsF", resourceCulture);
            }
        }
        
        public static string FFNetworkIxEqualsT {
            get {
                return ResourceManager.GetString("FFNetworkIxEqualsT", resourceCulture);
            }
        }
        
        public static string FFPathContainsF {
            get {
                return ResourceManager.GetString("FFPathContainsF", resourceCulture);
            }
        }
        
        public static string FFPathContainsT {
            get {
                return ResourceManager.GetString("FFPathContainsT", resourceCulture);
            }
        }
        
        public static string FFPathEqualF {
            get {
                return ResourceManager.GetString("FFPathEqualF", resourceCulture);
            }
        }
        
        public static string FFPathEqualT {
            get {
                return ResourceManager.GetString("FFPathEqualT", resourceCulture);
            }
        }
        
        public static string FFProcessIdEqualF {
            get {
                return ResourceManager.GetString("FFProcessIdEqualF", resourceCulture);
            }
        }
        
        public static string FFProcessIdEqualT {
            get {
                return ResourceManager.GetString("FFProcessIdEqualT", resourceCulture);
            }
        }
        
        public static string FFProtocolEqualF {
            get {
                return ResourceManager.GetString("FFProtocolEqualF", resourceCulture);
            }
        }
        
        public static string FFProtocolEqualT {
            get {
                return ResourceManager.GetString("FFProtocolEqualT", resourceCulture);
            }
        }
        
        public static string FFRemoteAddressInRangeF {
            get {
                return ResourceManager.GetString("FFRemoteAddressInRangeF", resourceCulture);
            }
        }
        
        public static string FFRemoteAddressInRangeT {
            get {
                return ResourceManager.GetString("FFRemoteAddressInRangeT", resourceCulture);
            }
        }
        
        public static string FFRemotePortInRangeF {
            get {
                return ResourceManager.GetString("FFRemotePortInRangeF", resourceCulture);
            }
        }
        
        public static string FFRemotePortInRangeT {
            get {
                return ResourceManager.GetString("FFRemotePortInRangeT", resourceCulture);
            }
        }
        
        public static string FFTagEqualF {
            get {
                return ResourceManager.GetString("FFTagEqualF", resourceCulture);
            }
        }
        
        public static string FFTagEqualT {
            get {
                return ResourceManager.GetString("FFTagEqualT", resourceCulture);
            }
        }
        
        public static string FFUserEqualF {
            get {
                return ResourceManager.GetString("FFUserEqualF", resourceCulture);
            }
        }
        
        public static string FFUserEqualT {
            get {
                return ResourceManager.GetString("FFUserEqualT", resourceCulture);
            }
        }
        
        public static string FilterPerTypeNone {
            get {
                return ResourceManager.GetString("FilterPerTypeNone", resourceCulture);
            }
        }
        
        public static string FilterPerTypePerApp {
            get {
                return ResourceManager.GetString("FilterPerTypePerApp", resourceCulture);
            }
        }
        
        public static string FilterPerTypePerConnection {
            get {
                return ResourceManager.GetString("FilterPerTypePerConnection", resourceCulture);
            }
        }
        
        public static string FilterPerTypePerProcess {
            get {
                return ResourceManager.GetString("FilterPerTypePerProcess", resourceCulture);
            }
        }
        
        public static string FiltersActivityNodeDesc {
            get {
                return ResourceManager.GetString("FiltersActivityNodeDesc", resourceCulture);
            }
        }
        
        public static string FiltersBtnAddFilter {
            get {
                return ResourceManager.GetString("FiltersBtnAddFilter", resourceCulture);
            }
        }
        
        public static string FiltersBtnDeleteFilter {
            get {
                return ResourceManager.GetString("FiltersBtnDeleteFilter", resourceCulture);
            }
        }
        
        public static string FiltersBtnEditFilter {
            get {
                return ResourceManager.GetString("FiltersBtnEditFilter", resourceCulture);
            }
        }
        
        public static string FiltersDataFltFor {
            get {
                return ResourceManager.GetString("FiltersDataFltFor", resourceCulture);
            }
        }
        
        public static string FiltersDataFltOther {
            get {
                return ResourceManager.GetString("FiltersDataFltOther", resourceCulture);
            }
        }
        
        public static string FiltersDataFltOtherHasNoRules {
            get {
                return ResourceManager.GetString("FiltersDataFltOtherHasNoRules", resourceCulture);
            }
        }
        
        public static string FiltersDataFltOtherHasRules {
            get {
                return ResourceManager.GetString("FiltersDataFltOtherHasRules", resourceCulture);
            }
        }
        
        public static string FiltersDataFltOtherIsNotPredef {
            get {
                return ResourceManager.GetString("FiltersDataFltOtherIsNotPredef", resourceCulture);
            }
        }
        
        public static string FiltersDataFltOtherIsNotTmp {
            get {
                return ResourceManager.GetString("FiltersDataFltOtherIsNotTmp", resourceCulture);
            }
        }
        
        public static string FiltersDataFltOtherIsPredef {
            get {
                return ResourceManager.GetString("FiltersDataFltOtherIsPredef", resourceCulture);
            }
        }
        
        public static string FiltersDataFltOtherIsTmp {
            get {
                return ResourceManager.GetString("FiltersDataFltOtherIsTmp", resourceCulture);
            }
        }
        
        public static string FiltersDataFltPerType {
            get {
                return ResourceManager.GetString("FiltersDataFltPerType", resourceCulture);
            }
        }
        
        public static string FiltersDataFltState {
            get {
                return ResourceManager.GetString("FiltersDataFltState", resourceCulture);
            }
        }
        
        public static string FiltersDataFltStateIsDead {
            get {
                return ResourceManager.GetString("FiltersDataFltStateIsDead", resourceCulture);
            }
        }
        
        public static string FiltersDataFltStateIsNotDead {
            get {
                return ResourceManager.GetString("FiltersDataFltStateIsNotDead", resourceCulture);
            }
        }
        
        public static string FiltersDataFltType {
            get {
                return ResourceManager.GetString("FiltersDataFltType", resourceCulture);
            }
        }
        
        public static string FiltersDataFltTypeComposite {
            get {
                return ResourceManager.GetString("FiltersDataFltTypeComposite", resourceCulture);
            }
        }
        
        public static string FiltersDataFltTypeFilter {
            get {
                return ResourceManager.GetString("FiltersDataFltTypeFilter", resourceCulture);
            }
        }
        
        public static string FiltersDataFltTypeZone {
            get {
                return ResourceManager.GetString("FiltersDataFltTypeZone", resourceCulture);
            }
        }
        
        public static string FiltersName {
            get {
                return ResourceManager.GetString("FiltersName", resourceCulture);
            }
        }
        
        public static string FiltersNotes {
            get {
                return ResourceManager.GetString("FiltersNotes", resourceCulture);
            }
        }
        
        public static string FiltersRules {
            get {
                return ResourceManager.GetString("FiltersRules", resourceCulture);
            }
        }
        
        public static string FiltersType {
            get {
                return ResourceManager.GetString("FiltersType", resourceCulture);
            }
        }
        
        public static string FilterTypeComposite {
            get {
                return ResourceManager.GetString("FilterTypeComposite", resourceCulture);
            }
        }
        
        public static string FilterTypeFilter {
            get {
                return ResourceManager.GetString("FilterTypeFilter", resourceCulture);
            }
        }
        
        public static string FilterTypeZone {
            get {
                return ResourceManager.GetString("FilterTypeZone", resourceCulture);
            }
        }
        
        public static string FitersActivityNodeName {
            get {
                return ResourceManager.GetString("FitersActivityNodeName", resourceCulture);
            }
        }
        
        public static string FltEdDnsNameHint {
            get {
                return ResourceManager.GetString("FltEdDnsNameHint", resourceCulture);
            }
        }
        
        public static string FltEdFilterEditor {
            get {
                return ResourceManager.GetString("FltEdFilterEditor", resourceCulture);
            }
        }
        
        public static string FltEdFilterFilterFunctions {
            get {
                return ResourceManager.GetString("FltEdFilterFilterFunctions", resourceCulture);
            }
        }
        
        public static string FltEdFilterName {
            get {
                return ResourceManager.GetString("FltEdFilterName", resourceCulture);
            }
        }
        
        public static string FltEdFilterPerType {
            get {
                return ResourceManager.GetString("FltEdFilterPerType", resourceCulture);
            }
        }
        
        public static string FltEdFilterSelectBaseFilters {
            get {
                return ResourceManager.GetString("FltEdFilterSelectBaseFilters", resourceCulture);
            }
        }
        
        public static string FltEdFilterType {
            get {
                return ResourceManager.GetString("FltEdFilterType", resourceCulture);
            }
        }
        
        public static string FltEdNoFltAddedMsg {
            get {
                return ResourceManager.GetString("FltEdNoFltAddedMsg", resourceCulture);
            }
        }
        
        public static string FltEdPathHint {
            get {
                return ResourceManager.GetString("FltEdPathHint", resourceCulture);
            }
        }
        
        public static string FltFunEdChooseFunction {
            get {
                return ResourceManager.GetString("FltFunEdChooseFunction", resourceCulture);
            }
        }
        
        public static string FltFunEdEmptyFunction {
            get {
                return ResourceManager.GetString("FltFunEdEmptyFunction", resourceCulture);
            }
        }
        
        public static string FltFunEdFilterFunctionEditor {
            get {
                return ResourceManager.GetString("FltFunEdFilterFunctionEditor", resourceCulture);
            }
        }
        
        public static string FltFunEdFunction {
            get {
                return ResourceManager.GetString("FltFunEdFunction", resourceCulture);
            }
        }
        
        public static string FltFunEdNoFunctionSelected {
            get {
                return ResourceManager.GetString("FltFunEdNoFunctionSelected", resourceCulture);
            }
        }
        
        public static string FltValEdAddApp {
            get {
                return ResourceManager.GetString("FltValEdAddApp", resourceCulture);
            }
        }
        
        public static string FltValEdAddValue {
            get {
                return ResourceManager.GetString("FltValEdAddValue", resourceCulture);
            }
        }
        
        public static string FltValEdEditValue {
            get {
                return ResourceManager.GetString("FltValEdEditValue", resourceCulture);
            }
        }
        
        public static string FltValEdValueList {
            get {
                return ResourceManager.GetString("FltValEdValueList", resourceCulture);
            }
        }
        
        public static string FltValIpRngEdExample {
            get {
                return ResourceManager.GetString("FltValIpRngEdExample", resourceCulture);
            }
        }
        
        public static string FltValIpRngEdIpRange {
            get {
                return ResourceManager.GetString("FltValIpRngEdIpRange", resourceCulture);
            }
        }
        
        public static string FltValNetNetwork {
            get {
                return ResourceManager.GetString("FltValNetNetwork", resourceCulture);
            }
        }
        
        public static string FltValPathEdPath {
            get {
                return ResourceManager.GetString("FltValPathEdPath", resourceCulture);
            }
        }
        
        public static string FltValPathEdPathFragment {
            get {
                return ResourceManager.GetString("FltValPathEdPathFragment", resourceCulture);
            }
        }
        
        public static string FltValPortRngEdExample {
            get {
                return ResourceManager.GetString("FltValPortRngEdExample", resourceCulture);
            }
        }
        
        public static string FltValPortRngEdInvalidPortRangeMsg {
            get {
                return ResourceManager.GetString("FltValPortRngEdInvalidPortRangeMsg", resourceCulture);
            }
        }
        
        public static string FltValPortRngEdPortRange {
            get {
                return ResourceManager.GetString("FltValPortRngEdPortRange", resourceCulture);
            }
        }
        
        public static string FltValPortRngErrorInvalid {
            get {
                return ResourceManager.GetString("FltValPortRngErrorInvalid", resourceCulture);
            }
        }
        
        public static string FltValProtocol {
            get {
                return ResourceManager.GetString("FltValProtocol", resourceCulture);
            }
        }
        
        public static string FltValUser {
            get {
                return ResourceManager.GetString("FltValUser", resourceCulture);
            }
        }
        
        public static string ForwardAppNodeInfo {
            get {
                return ResourceManager.GetString("ForwardAppNodeInfo", resourceCulture);
            }
        }
        
        public static string ForwardAppNodeName {
            get {
                return ResourceManager.GetString("ForwardAppNodeName", resourceCulture);
            }
        }
        
        public static string ForwardInstNodeInfo {
            get {
                return ResourceManager.GetString("ForwardInstNodeInfo", resourceCulture);
            }
        }
        
        public static string ForwardInstNodeName {
            get {
                return ResourceManager.GetString("ForwardInstNodeName", resourceCulture);
            }
        }
        
        public static string FwActionAllow {
            get {
                return ResourceManager.GetString("FwActionAllow", resourceCulture);
            }
        }
        
        public static string FwActionAsk {
            get {
                return ResourceManager.GetString("FwActionAsk", resourceCulture);
            }
        }
        
        public static string FwActionBlock {
            get {
                return ResourceManager.GetString("FwActionBlock", resourceCulture);
            }
        }
        
        public static string FwActionDeny {
            get {
                return ResourceManager.GetString("FwActionDeny", resourceCulture);
            }
        }
        
        public static string FwActionNone {
            get {
                return ResourceManager.GetString("FwActionNone", resourceCulture);
            }
        }
        
        public static string FwrForApp {
            get {
                return ResourceManager.GetString("FwrForApp", resourceCulture);
            }
        }
        
        public static string FwrForLAddr {
            get {
                return ResourceManager.GetString("FwrForLAddr", resourceCulture);
            }
        }
    }
}
