/*
 * Provides the priority settings panel for the active client. PriCtrl, as a module, listens to
 * MainVM's ActiveClientChanged between OnStarted and OnStopped and hands the current client to
 * PriVM. PriVM keeps one FormValue per setting in a FormValueContainer. It loads them from the
 * client's PrioritySettings whenever the client or its settings change. On Apply it runs the save
 * actions into one PrioritySettings object and assigns that back to the client model, while
 * HasChange mirrors the container's change state for binding.
 */
using CoreLib.Forms;
using Locktime.Wpf.Controls;
using NetLimiter.Service;
using NLClientApp.Core;
using NLClientApp.Core.MarkupExtensions;
using NLClientApp.Core.ViewModels;
using NLInterop;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace NLClientApp.Priorities
{
    /// <summary>
    /// Interaction logic for PriCtrl.xaml
    /// </summary>
    public partial class PriCtrl : UserControl, Locktime.Wpf.Controls.IModule
    {
        PriVM _vm;

        public PriCtrl()
        {
            InitializeComponent();
            this.DataContext = _vm = new PriVM();
        }

        ~PriCtrl()
        {
        }

        public void OnStarted()
        {
            // The event handler stays attached only while the module runs. Setting Client also
            // loads the current settings into the form.
            MainVM.Current.ActiveClientChanged += this.OnActiveServiceChanged;
            _vm.Client = MainVM.Current.ActiveClient;
        }

        public void OnIsShownChanged(bool isShown)
        {
        }

        public void OnStopped()
        {
            MainVM.Current.ActiveClientChanged -= this.OnActiveServiceChanged;
            // Clearing Client detaches PriVM from the old model's PrioritySettingsChanged event.
            _vm.Client = null;
        }

        private void OnActiveServiceChanged(object sender, ActiveClientChangedEventArgs e)
        {
            _vm.Client = MainVM.Current.ActiveClient;
        }


       
        


        /// <summary>
        /// Any exception from saving or assigning the settings is shown in an error dialog instead
        /// of leaving the click handler.
        /// </summary>
        private void BtnApply_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _vm.Apply();
            }
            catch (Exception ex) 
            {
                UIHelper.ShowError(this, ex);
            }
        }


        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {                        
            // Only the form values are reset. The client keeps its settings because Apply is not
            // called.
            _vm.Reset();           
        }

        private void BtnResetToDefault_Click(object sender, RoutedEventArgs e)
        {
            // Unlike Reset, this loads a new PrioritySettings into the form and applies it at
            // once, so the client receives those values.
            _vm.ResetToDefault();
            try
            {
                _vm.Apply();
            }
            catch (Exception ex)
            {
                UIHelper.ShowError(this, ex);
            }
        }
    }


    public class PriVM : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Maps each reaction speed except Dynamic to its localized label. It is exposed as a
        /// sequence of key/value pairs for binding.
        /// </summary>
        private Dictionary<PriorityReactionSpeedType, string> _reactionSpeeds = new Dictionary<PriorityReactionSpeedType, string>();

        public IEnumerable ReactionSpeeds => _reactionSpeeds;

        FormValueContainer _values = new FormValueContainer();

        public FormValue<int> CriticalMin { get; protected set; }
        public FormValue<int> CriticalMax { get; protected set; }
        public FormValue<int> HighMax { get; protected set; }
        public FormValue<int> NormalMax { get; protected set; }

        
        public FormValue<bool> UseReservationWhenIdle { get; protected set; }
        public FormValue<bool> Adaptive { get; protected set; }
        public FormValue<bool> UseNewMethod { get; protected set; }
        public FormValue<PriorityReactionSpeedType> ReactionSpeedType { get; protected set; }


        /// <summary>
        /// One instance receives every save action and is the object assigned to the client on
        /// Apply. Later applies reuse this same instance.
        /// </summary>
        PrioritySettings _priSettings = new PrioritySettings();
        

        public PriVM()
        {
            // The coerce actions keep CriticalMin at or below CriticalMax. Raising the minimum to
            // 40 while the maximum is 30 also sets the maximum to 40. Lowering the maximum below
            // the minimum pulls the minimum down with it.
            CriticalMin = _values.Create<int>()
                .WithSaveAction(x =>
                {
                    // CriticalMin is stored as ReservationPercent and CriticalMax as
                    // CriticalPercent.
                    _priSettings.ReservationPercent = x;
                })
                .WithCoerceValue(x =>
                {
                    if (x > CriticalMax.Value)
                        CriticalMax.Value = x;

                    return x;
                });

            CriticalMax = _values.Create<int>()
                .WithSaveAction(x =>
                {
                    _priSettings.CriticalPercent = x;
                })
                .WithCoerceValue(x =>
                {
                    if(x < CriticalMin.Value)
                        CriticalMin.Value = x;

                    return x;
                });


            HighMax = _values.Create<int>()
                .WithSaveAction(x =>
                {
                    _priSettings.HighPercent = x;
                });

            NormalMax = _values.Create<int>()
                .WithSaveAction(x =>
                {
                    _priSettings.NormalPercent = x;
                });

            ReactionSpeedType = _values.Create<PriorityReactionSpeedType>()
                .WithSaveAction(x =>
                {
                    _priSettings.ReactionSpeedType = x;
                });

            Adaptive = _values.Create<bool>()
                .WithSaveAction(x =>
                {
                    _priSettings.Adaptive = x;
                });

            
            UseNewMethod = _values.Create<bool>()
                .WithSaveAction(x =>
                {
                    _priSettings.UseNewMethod = x;
                });

            UseReservationWhenIdle = _values.Create<bool>()
                .WithSaveAction(x =>
                {
                    _priSettings.UseReservationWhenIdle = x;
                });


            // Dynamic is left out of the choices. Each label's resource key is "PriReactionSpeed"
            // followed by the enum member's name.
            foreach (PriorityReactionSpeedType reactionSpeed in Enum.GetValues(typeof(PriorityReactionSpeedType)).Cast<PriorityReactionSpeedType>().Where(x => x != PriorityReactionSpeedType.Dynamic))
            {
                var s = "PriReactionSpeed" + Enum.GetName(typeof(PriorityReactionSpeedType), reactionSpeed);
                s = s.GetString();
                _reactionSpeeds.Add(reactionSpeed, s);
            }

            _values.Changed += _values_Changed;
        }

        private void _values_Changed(object sender, EventArgs e)
        {
            // HasChange is assigned only when it differs, so the notification fires once per
            // actual change of state.
            bool changed = _values.HasChange;

            if (HasChange != changed)
            {
                HasChange = changed;
            }
        }

        bool _hasChange;


        public void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }


        public bool HasChange
        {
            get => _hasChange;
            set
            {
                if (_hasChange != value)
                {
                    _hasChange = value;
                    OnPropertyChanged(nameof(HasChange));
                }
            }
        }


        NLClientVM _client;
        public NLClientVM Client
        {
            get => _client;
            set {
                // Switching clients moves the PrioritySettingsChanged subscription from the old
                // model to the new one, so only the current client's updates reload the form.
                if(_client != value)
                {
                    if(_client != null)
                    {
                        _client.Model.PrioritySettingsChanged -= Svc_PrioritySettingsChanged;
                    }
                    _client = value;
                    if(_client != null)
                    {
                        _client.Model.PrioritySettingsChanged += Svc_PrioritySettingsChanged;
                        // Setting Client to null leaves the form values as they were.
                        InitSettings();
                    }
                    OnPropertyChanged(nameof(Client));
                }
            }
        }

        /// <summary>
        /// Any settings change on the client reloads all form values from the client's settings
        /// through Init.
        /// </summary>
        private void Svc_PrioritySettingsChanged(object sender, EventArgs e)
        {
            InitSettings();
        }

        void InitSettings(PrioritySettings settings = null)
        {
            // Without an explicit settings object, the client's current settings are used. With
            // neither, nothing is initialized.
            if (settings == null && _client != null)
            {
                settings = _client.Model.PrioritySettings;
            }
            if (settings != null)
            {
                CriticalMin.Init(settings.ReservationPercent);
                CriticalMax.Init(settings.CriticalPercent);
                HighMax.Init(settings.HighPercent);
                NormalMax.Init(settings.NormalPercent);
                ReactionSpeedType.Init(settings.ReactionSpeedType);
                Adaptive.Init(settings.Adaptive);
                UseNewMethod.Init(settings.UseNewMethod);
                UseReservationWhenIdle.Init(settings.UseReservationWhenIdle);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Reset()
        {
            _values.Reset();
        }

        public void Apply()
        {
            // Save(true) runs the save actions into _priSettings before that object is assigned to
            // the client model. Client must be set before Apply, because _client is dereferenced
            // here.
            _values.Save(true);
            _client.Model.PrioritySettings = _priSettings;
        }

        internal void ResetToDefault()
        {
            // Only the form is filled with the defaults here; BtnResetToDefault_Click applies them
            // afterwards.
            InitSettings(new PrioritySettings());
        }
    }
}
