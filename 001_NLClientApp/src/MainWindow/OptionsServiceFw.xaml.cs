/*
 * Backs the firewall options page for a connected service client. The view model reads four values
 * from the client model: whether the firewall is enabled, whether the client runs on firewall
 * requests, and the default inbound and outbound actions. The first two write back through their
 * own callbacks. The two actions only raise a flag, and Save uses it to send both together.
 */
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.Options;
using NLClientApp.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.MainWindow
{
    /// <summary>
    /// Options page of the service's firewall (blocker).
    /// </summary>
    public partial class OptionsServiceFw : UserControl
    {
        public OptionsServiceFw(NLClientVM client)
        {
            DataContext = new OptionsServiceFwVM(client);
            InitializeComponent();
        }
    }

    class OptionsServiceFwVM : OptionsPageVM
    {
        OptionsValue<bool> _isFwEnabled;
        OptionsValue<bool> _runClientOnFwr;
        OptionsValue<FwAction> _defFwaIn;
        OptionsValue<FwAction> _defFwaOut;

        List<FwAction> _fwaList;

        bool _saveDefFwa;

        public List<FwAction> FwaList { get { return _fwaList; } }

        public NLClientVM Client { get; protected set; }


        public OptionsServiceFwVM(NLClientVM client)
        {
            // None and Limit are left out of the choices; every other FwAction value is offered.
            _fwaList = Enum.GetValues(typeof(FwAction)).Cast<FwAction>().Where(x => x != FwAction.None).Where(x => x != FwAction.Limit).ToList();
            Client = client;
            // With a null client nothing is registered, and the four wrappers stay null.
            if(Client != null)
            {
                // Starts from the client view model's value but is written to its Model.
                _isFwEnabled = RegisterValue(Client.IsFwEnabled, (x) => Client.Model.IsFwEnabled = x);
                _runClientOnFwr = RegisterValue(Client.Model.RunClientOnFwRqeust, (x) => Client.Model.RunClientOnFwRqeust = x);

                FwAction fwaIn, fwaOut;
                Client.Model.GetDefaultFwAction(out fwaIn, out fwaOut);

                // These callbacks store nothing themselves. They raise _saveDefFwa so that Save
                // can write inbound and outbound together in one SetDefaultFwAction call.
                _defFwaIn = RegisterValue(fwaIn, (x) => _saveDefFwa = true);
                _defFwaOut = RegisterValue(fwaOut, (x) => _saveDefFwa = true);
            }
        }

        public bool IsFwEnabled
        {
            get { return _isFwEnabled.Value; }
            set { _isFwEnabled.Value = value; }
        }

        public bool RunClientOnFwr
        {
            get { return _runClientOnFwr.Value; }
            set { _runClientOnFwr.Value = value; }
        }

        public FwAction DefFwaIn
        {
            get { return _defFwaIn.Value; }
            set { _defFwaIn.Value = value; }
        }

        public FwAction DefFwaOut
        {
            get { return _defFwaOut.Value; }
            set { _defFwaOut.Value = value; }
        }

        public override void Save()
        {
            base.Save();
            // base.Save runs before this test. If the flag is set, both current actions are sent
            // and the flag is cleared, so a later Save with no action change sends nothing.
            if (_saveDefFwa)
            {
                Client.Model.SetDefaultFwAction(DefFwaIn, DefFwaOut);
                _saveDefFwa = false;
            }
        }
    }
}
