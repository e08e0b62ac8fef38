using NLClientApp.Core.ViewModels;
using NetLimiter.Service;
using Locktime.Wpf;
using System.Windows;
using VirusTotalNET.ResponseCodes;

namespace NLClientApp.Core.ViewModels
{
}
