/*
 * Declares internal enums of numbered options: UnionChoice, UiChoice, RevocationCheckFlags,
 * StateAction, TrustProviderFlags, UIContext and AllocMethod. Most count up by one from their
 * first explicit value. TrustProviderFlags instead gives each member a single bit, so members can
 * be OR-ed together.
 */
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace NLClientApp.AuthenticodeTools
{
    enum UnionChoice
    {
        /// <summary>
        /// Starting at 1 gives File through Cert the values 1 to 5.
        /// </summary>
        File = 1,
        Catalog,
        Blob,
        Signer,
        Cert
    } ;

    enum UiChoice
    {
        All = 1,
        NoUI,
        NoBad,
        NoGood
    } ;

    enum RevocationCheckFlags
    {
        None = 0,
        WholeChain
    } ;

    enum StateAction
    {
        Ignore = 0,
        Verify,
        Close,
        AutoCache,
        AutoCacheFlush
    } ;

    enum TrustProviderFlags
    {
        /// <summary>
        /// Each value is a separate bit; for example, UseIE4Trust | HashOnly is 0x201.
        /// </summary>
        UseIE4Trust = 0x00000001,
        NoIE4Chain = 0x00000002,
        NoPolicyUsage = 0x00000004,
        RevocationCheckNone = 0x00000010,
        RevocationCheckEndCert = 0x00000020,
        RevocationCheckChain = 0x00000040,
        RecovationCheckChainExcludeRoot = 0x00000080,
        Safer = 0x00000100,
        HashOnly = 0x00000200,
        UseDefaultOSVerCheck = 0x00000400,
        LifetimeSigning = 0x00000800
    } ;

    enum UIContext
    {
        Execute = 0,
        Install
    } ;

    enum AllocMethod
    {
        HGlobal = 0,
        CoTaskMem
    };
}
