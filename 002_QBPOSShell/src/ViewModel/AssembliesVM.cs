using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.Addons;
using Microsoft.Win32;
using QBPOSShell.View.AssemblyManager;

namespace QBPOSShell.ViewModel
{
    /// <summary>
    /// The add-on manager: the add-ons of an AssemblyManagerVM with their flags saved to the engine's
    /// preferences, and add-on files added, updated or removed in the folder the loader reads at start.
    /// </summary>
    public class AssembliesVM : ViewModelDlgBase
    {
        readonly POSService _service;
        readonly Preferences _prefs;
        readonly string _addonsDir;
        object _currentMessage;

        public AssembliesVM(AddonLoader loader, POSService service, AssemblyManagerVM vm, Preferences prefs)
        {
            _service = service;
            _prefs = prefs;
            _addonsDir = Path.Combine(Path.GetDirectoryName(loader.GetType().Assembly.Location), "Addons");
            Addons = vm.Addons;
            Addons.ForEach(a => a.Owner = this);
        }

        public List<InternalAssembly> Addons { get; private set; }

        public ICommand AddAddonCommand => new DelegatingCommand { ExecuteRequested = _ => CopyAddon(null) };

        public object CurrentMessage
        {
            get { return _currentMessage; }
            set { _currentMessage = value; RaisePropertyChanged("CurrentMessage"); }
        }

        /// <summary>
        /// The loader loads only enabled add-ons: those active and trusted.
        /// </summary>
        internal void Save(InternalAssembly addon)
        {
            var key = addon.Assembly.AddonKey.ToString();
            var entry = _prefs.PosSdk.GetAddonEntry(key) ?? _prefs.PosSdk.AddAddonEntry(key);
            entry.Active = addon.IsActive;
            entry.Trusted = addon.IsTrusted;
            entry.Enabled = addon.IsActive && addon.IsTrusted;
            _service.SimpleRESTQuery("put setup/saveaddons " + _prefs.PosSdk.SaveAddonsToXmlText(), false);
            CurrentMessage = "The add-ons change when the program starts again.";
        }

        /// <summary>
        /// Copies a chosen DLL over target, or with no target into a folder of its own named as the file.
        /// </summary>
        internal void CopyAddon(string target)
        {
            var dialog = new OpenFileDialog { Filter = "Add-ons (*.dll)|*.dll" };
            if (dialog.ShowDialog() != true) return;
            target = target ?? Path.Combine(_addonsDir, Path.GetFileNameWithoutExtension(dialog.FileName), Path.GetFileName(dialog.FileName));
            RunFileWork(() => { Directory.CreateDirectory(Path.GetDirectoryName(target)); File.Copy(dialog.FileName, target, true); });
        }

        internal void Remove(InternalAssembly addon)
        {
            if (System.Windows.MessageBox.Show("Remove the add-on " + addon.Name + "?", "Add-ons", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                RunFileWork(() => Directory.Delete(addon.AppDirectory, true));
        }

        /// <summary>
        /// Shows what failed (e.g. the file of a loaded add-on is in use) instead of the restart note.
        /// </summary>
        void RunFileWork(Action work)
        {
            try
            {
                work();
                CurrentMessage = "The add-ons change when the program starts again.";
            }
            catch (Exception e)
            {
                CurrentMessage = e.Message;
            }
        }
    }

    /// <summary>
    /// One loaded add-on in the manager. Activating one not yet trusted shows its certificate first:
    /// it becomes trusted when the user accepts a certificate that is not invalid.
    /// </summary>
    public class InternalAssembly : ViewModelBase
    {
        CertificateState? _certificateState;

        public AddonAssembly Assembly { get; set; }
        public OverlayManager Overlay { get; set; }
        public bool IsTrusted { get; set; }
        public bool IsActive { get; set; }
        internal AssembliesVM Owner { get; set; }

        public string Name => Assembly.Title;
        public string Description => Assembly.Description;
        public string Author => Assembly.Company;
        public string FirstTimeRunAssemblyPath => Assembly.AssemblyFileName;
        public string AppDirectory => Path.GetDirectoryName(Assembly.AssemblyFileName);
        public string Status => IsActive && IsTrusted ? "Success" : "Conflict";

        /// <summary>
        /// As ViewCertificate reads it: no readable signature, a chain or file signature that fails to
        /// verify, outside its dates, or good.
        /// </summary>
        public CertificateState AddonCertificateState => _certificateState ??= ReadCertificateState();

        CertificateState ReadCertificateState()
        {
            X509Certificate2 certificate;
            try
            {
                certificate = new X509Certificate2(X509Certificate.CreateFromSignedFile(Assembly.AssemblyFileName));
            }
            catch (Exception)
            {
                return CertificateState.CsNoCert;
            }
            if (!certificate.Verify() || !CertificateFile.IsFileSignatureValid(Assembly.AssemblyFileName)) return CertificateState.CsInvalidCert;
            return certificate.NotBefore > DateTime.Now || certificate.NotAfter < DateTime.Now ? CertificateState.CsExpiredCert : CertificateState.CsGoodCert;
        }

        public ICommand ToggleAddonCommand => new DelegatingCommand { ExecuteRequested = _ => Toggle() };
        public ICommand AddAddonUpdateCommand => new DelegatingCommand { ExecuteRequested = _ => Owner.CopyAddon(Assembly.AssemblyFileName) };
        public ICommand RemoveAddonCommand => new DelegatingCommand { ExecuteRequested = _ => Owner.Remove(this) };
        public ICommand ViewCertificateCommand => new DelegatingCommand { ExecuteRequested = _ => new ViewCertificate { FileName = Assembly.AssemblyFileName }.ShowDialog() };

        void Toggle()
        {
            bool activate = Status != "Success";
            if (activate && !IsTrusted)
            {
                var window = new ViewCertificate { FileName = Assembly.AssemblyFileName };
                IsTrusted = window.ShowDialog() == true && window.State != CertificateState.CsInvalidCert;
                if (!IsTrusted) return;
            }
            IsActive = activate;
            Owner.Save(this);
            RaisePropertyChanged("Status");
        }
    }
}
