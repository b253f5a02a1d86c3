/*
 * Builds the list of loaded add-ons shown in a dialog, taking each add-on's trusted and active
 * flags from the preferences entry stored under its add-on key. In new-only mode it keeps just the
 * add-ons that have no entry and creates an entry for each of them. If any entry was created, it
 * sends the full add-on list to the service as a save command.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;
using Autofac;
using Intuit.LORVIVIO.Common;
using Intuit.LORVIVIO.QBPOSInterop;
using Intuit.LORVIVIO.QBPOSInterop.Addons;

namespace QBPOSShell.ViewModel
{
	public class AssemblyManagerVM : ViewModelDlgBase
	{
		readonly IComponentContext _context;
		private readonly AddonLoader _addonLoader;
		public List<InternalAssembly> Addons { get; private set; }
		public bool NewOnly { get; private set; }

		public AssemblyManagerVM(IComponentContext context, bool newOnly)
		{
			_context = context;
			NewOnly = newOnly;
			_addonLoader = context.Resolve<AddonLoader>();
			Addons = new List<InternalAssembly>();
			Addons.AddRange(_addonLoader.LoadedAddonsInfo.Select(a => new InternalAssembly { Assembly = a, Overlay = context.Resolve<ShellVM>().DlgOverlay }));
			var prefs = context.Resolve<Preferences>();
			foreach (var addon in Addons)
			{
				var entry = prefs.PosSdk.GetAddonEntry(addon.Assembly.AddonKey.ToString());
				if (entry != null)
				{
					addon.IsTrusted = entry.Trusted;
					addon.IsActive = entry.Active;
				}
			}

			if (!newOnly) return;

			//  If this is only to process new assemblies, then display any that do not have an entry in the preferences.
			bool entriesAdded = false;
			// Walking backwards lets RemoveAt drop items without shifting the indexes still to be
			// visited.
			for (int i = Addons.Count - 1; i >= 0; i--)
			{
				var key = Addons[i].Assembly.AddonKey.ToString();
				if (prefs.PosSdk.GetAddonEntry(key) != null)
				{
					Addons.RemoveAt(i);
				}
				else
				{
					prefs.PosSdk.AddAddonEntry(key);
					entriesAdded = true;
				}
			}

			// When every add-on already had an entry, nothing changed, so no save command is sent.
			if (entriesAdded == false)
			{
				return;
			}

			var cmdText = "put setup/saveaddons " + prefs.PosSdk.SaveAddonsToXmlText();
			var s = _context.Resolve<POSService>();
			s.SimpleRESTQuery(cmdText, false);
		}

	}

}
