using NetLimiter;
using NetLimiter.Service;
using System.Windows;
using System.Windows.Threading;
using NLClientApp.Core.Properties;
using NLClientApp.AppDb;

namespace NLClientApp.Core.ViewModels
{
}
