using NLClientApp.Core.ViewModels;
using NetLimiter.Service;
using Locktime.Wpf;
using System.Windows;

namespace NLClientApp.Core.ViewModels
{
}
