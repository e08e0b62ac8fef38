/*
 * Wraps a license for display, turning its flags and dates into localized strings and booleans for
 * the UI. Most properties read the model live. The extended-expiration details are computed once
 * in the constructor and kept. The static helpers format status and details and can be used
 * without an instance.
 */
using System;
using System.Text;
using NetLimiter.Service;
using System.Windows;
using NLClientApp.Core.MarkupExtensions;

namespace NLClientApp.Core.ViewModels
{
    public class NLLicenseVM
    {
        
        NLLicense _model;
        /// <summary>
        /// Fixed at construction from the model, so later changes to the model are not reflected
        /// here.
        /// </summary>
        string _expirationDetails;

        public NLLicense Model => _model;
        public bool IsTestingVersion => _model.IsTestingVersion;

        /// <summary>
        /// Converted to local time before formatting as a long date.
        /// </summary>
        public string Expiration => _model.Expiration.ToLocalTime().ToLongDateString();
        
        /// <summary>
        /// A cancelled license never reports as expired here; `IsExpiredOrCancelled` covers both
        /// cases.
        /// </summary>
        public bool IsExpired => !_model.IsCancelled && _model.IsExpired;
        public bool IsExpiredOrCancelled => _model.IsExpired || _model.IsCancelled;
        /// <summary>
        /// Together with the next three flags and `IsTestingExpiration`, this splits expiration by
        /// license kind: testing, registered (recurring or not) and trial.
        /// </summary>
        public bool IsTrialExpiration => _model.IsExpired && !_model.IsTestingVersion && !_model.IsRegistered;
        public bool IsRegExpiration => _model.IsExpired && !_model.IsTestingVersion && _model.IsRegistered;
        public bool IsRegExpirationRecurring => _model.IsExpired && !_model.IsTestingVersion && _model.IsRegistered && _model.IsRecurring;
        public bool IsRegExpirationNonRecurring => _model.IsExpired && !_model.IsTestingVersion && _model.IsRegistered && !_model.IsRecurring;
        public bool IsTestingExpiration => _model.IsExpired && _model.IsTestingVersion;

        public bool IsRecurring => _model.IsRegistered && _model.IsRecurring;
        public string RenewalTypeStr => IsRecurring 
            ? LangExtension.GetString("RenewalTypeAuto")
            : LangExtension.GetString("RenewalTypeManual");
        public string PlanId => _model.PlanId;

        public bool IsCancelled => _model.IsCancelled;

        public string ExpirationStatus => ToExpirationStatusMsg(_model);
        public string ExpirationDetails => _expirationDetails;
        public bool HasExpirationDetails => _expirationDetails != null;

        /// <summary>
        /// True for any value up to 5, including zero and negative day counts.
        /// </summary>
        public bool IsExpirationAproaching => _model.DaysLeft <= 5;

        /// <summary>
        /// Cancellation takes precedence over expiry. Expired licenses pick a message by testing,
        /// registered or trial, in that order. Otherwise `DaysLeft` fills placeholder {0} of
        /// "MsgDaysLeft".
        /// </summary>
        public static string ToExpirationStatusMsg(NLLicense lic)
        {
            if (!lic.IsCancelled)
            {
                if (lic.IsExpired)
                {
                    return LangExtension.GetString(lic.IsTestingVersion
                        ? "StatusTestingExpired"
                        : lic.IsRegistered
                        ? "StatusRegExpired"
                        : "StatusTrialExpired");
                }
                else
                {
                    return string.Format(LangExtension.GetString("MsgDaysLeft"), lic.DaysLeft);
                }
            }
            else
                return LangExtension.GetString("MsgSubscriptionCancelled");
        }

        /// <summary>
        /// Null for unregistered licenses. Within the extended period the named {days} placeholder
        /// is replaced, so 3 extended days left puts "3" into the unrestricted message. After that
        /// period the restricted message is returned.
        /// </summary>
        public static string ToExpirationDetails(NLLicense lic)
        {
            if (!lic.IsRegistered)
                return null;

            if (!lic.IsExtendedExpired)
                return LangExtension.GetString("StatusExpiredUnrestricted")
                    .Replace("{days}", lic.ExtendedDaysLeft.ToString());
            else
                return LangExtension.GetString("StatusExpiredRestricted");
        }

        public string DaysLeftStr => _model.DaysLeft.ToString();

        public bool IsRegistered => _model.IsRegistered;
        /// <summary>
        /// Checked in order: registered first, then testing, and trial otherwise.
        /// </summary>
        public string IsRegisteredStr => _model.IsRegistered
            ? LangExtension.GetString("AboutWndLicStateRegistered")
            : _model.IsTestingVersion
            ? LangExtension.GetString("AboutWndLicStateTesting")
            : LangExtension.GetString("AboutWndLicStateTrial");

        public string RegName => _model.RegName;
        public int Quantity => _model.Quantity;
        public string LicenseType => _model.LicenseType;

        public NLLicenseVM(NLLicense model)
        {
            // Fails on a null model before the details are computed, since those need it.
            _model = model ?? throw new ArgumentNullException();
            _expirationDetails = ToExpirationDetails(_model);
        }
    }
}
