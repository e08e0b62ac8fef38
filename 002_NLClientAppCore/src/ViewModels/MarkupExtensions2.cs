using System;
using NetLimiter.Service;
using System.Windows.Markup;
using System.Windows.Controls;
using NetLimiter;
using System.Windows;
using NetLimiter.CNN;
using PR = NetLimiter.Service.Properties.Resources;
using TimeSpan = NetLimiter.Service.TimeSpan;
using C = System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Runtime.Serialization.Json;
using NLClientApp.Core.ViewModels;
using TR = NetLimiter.Service.PathHelper;
using NLClientApp.Core.DataFilters;

namespace NLClientApp.Core.ViewModels
{
}
