/*
 * Declares the AppNameType choices, with FileName, FilePath and FileDesc fixed at 0 to 2. It also
 * declares an interface for nodes that expose their client, app id, app path and app name.
 */
using System;
using NetLimiter;
using PR = NetLimiter.Service.Properties.Resources;
using NetLimiter.Service;
using System.Windows.Threading;
using TimeSpan = NetLimiter.Service.TimeSpan;
using System.Windows;
using System.Security.Cryptography;
using System.Xml.Serialization;
using PU = NetLimiter.Service.PathHelper;
using NLClientApp.AppDb;

namespace NLClientApp.Core.ViewModels
{
    public enum AppNameType { FileName= 0, FilePath= 1, FileDesc= 2}

    public interface INodeWithApp {
		NLClientVM Client { get; }
		AppId AppId { get; }
		string AppPath { get; }
		string AppName {get;}
	}
}
