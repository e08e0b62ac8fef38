using NetLimiter.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace NLClientApp.Core.ViewModels
{
    /// <summary>
    /// One network the service knows. Filters name it by its Index (FFNetworkIxEquals); the
    /// service removes it by its Id.
    /// </summary>
    public class NetworkVM : ViewModel, INodeWithFilter
    {
        public NetworkVM(NLClientVM client, NetworkInfo model)
        {
            if (model == null)
                throw new ArgumentNullException(nameof(model));

            Client = client;
            Model = model;
        }

        public NLClientVM Client { get; }

        public NetworkInfo Model { get; }

        public string Name => Model.Name;

        /// <summary>
        /// The description of the network interface that carries this network, when the service
        /// runs on this machine and the interface is there; empty otherwise.
        /// </summary>
        public string ConnectionName => FindLocalInterface()?.Description ?? string.Empty;

        /// <summary>
        /// The name, with the connection in brackets when it tells more, e.g. "Ethernet (Intel(R)
        /// Ethernet Connection)".
        /// </summary>
        public string NameDesc
        {
            get
            {
                var cnnName = ConnectionName;
                if (string.IsNullOrEmpty(cnnName) || cnnName == Name)
                    return Name;

                return Name + " (" + cnnName + ")";
            }
        }

        /// <summary>
        /// For this machine's service, whether the network's interface is up now. The service of
        /// another machine lists only the networks it sees, so its networks count as active.
        /// </summary>
        public bool IsActive
        {
            get
            {
                if (Client == null || !Client.Model.IsLocalhost)
                    return true;

                var nic = FindLocalInterface();
                return nic != null && nic.OperationalStatus == OperationalStatus.Up;
            }
        }

        NetworkInterface FindLocalInterface()
        {
            if (Client == null || !Client.Model.IsLocalhost)
                return null;

            try
            {
                return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(x => x.Id == Model.Id);
            }
            catch (NetworkInformationException)
            {
                return null;
            }
        }

        /// <summary>
        /// True for a filter that matches this network only: one matching FFNetworkIxEquals
        /// function holding this network's index, and no base filters.
        /// </summary>
        public bool HasFilter(FilterVM flt)
        {
            return FilterVMExtensions.HasOnlyValue<FFNetworkIxEquals, ushort>(flt.Model, Model.Index);
        }

        public IEnumerable<FilterVM> NodeFilters
        {
            get
            {
                if (Client == null)
                    return Enumerable.Empty<FilterVM>();

                return Client.Filters.Where(x => HasFilter(x));
            }
        }

        /// <summary>
        /// A new filter named after the network that matches it by index; it is not added to the
        /// service here.
        /// </summary>
        public FilterVM CreateNodeFilter()
        {
            var fn = new FFNetworkIxEquals();
            fn.Values.Add(Model.Index);

            var flt = new Filter(Name);
            flt.Functions.Add(fn);

            return FilterVM.Create(Client, flt);
        }
    }
}
