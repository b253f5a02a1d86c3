/*
 * Keeps one shared BasketData per target document type and held-document ID, creating each lazily
 * in GetBasketData. An "unhold" command moves baskets to a new document ID. A change of the
 * licensed database ID discards every basket.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using ZenvoVel.Logging;
using QBPOSShell.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive;

namespace QBPOSShell.ViewModel.Basket
{
    public class BasketManager
    {
		public BasketManager(POSService service, POSServiceAppHandler appHandler, Preferences prefs)
		{
			_logger = new Logger(GetType());

			_service = service;
			_prefs = prefs;
            _cache = ListDataCache.GetEntityCache(service, SchemaType.Item);
            _dbID = prefs.License.DatabaseID;

			// Only commands whose text starts with "unhold", in any letter case, reach
			// ProcessUnhold.
			_service.CommandSub
				.Where(x => x.Command.Command.StartsWith("unhold", StringComparison.OrdinalIgnoreCase))
				.OnComplete()
				.Subscribe(ProcessUnhold);
			appHandler.WhenPrefsOrSecChanged.Subscribe(_ => ProcessSecurity());
		}

		public BasketData GetBasketData(BasketTargetMessage message)
		{
			// If the held document can't be read back, it counts as no held document, so the
			// lookup falls back to the target's fresh basket with RefSID 0.
			if (!HeldDocExists(message.Target, message.RefSID))
			{
				message.RefSID = 0;
			}

			var retVal = _baskets.FirstOrDefault(x => x.Target == message.Target && x.RefSID == message.RefSID);
			if (retVal == null)
			{
				retVal = new BasketData(message, _cache, _service);
				_baskets.Add(retVal);
			}

			return retVal;
		}

		private bool HeldDocExists(BasketTarget target, long refSID)
		{
			// The reference ID is read with the schema of the basket's target; IsBrandNew after
			// the read means no record was found.
			var docInfo = new ServiceData(refSID, SchemaHelper.GetEntitySchema(_service, TargetToSchema(target)), _service);
			ServiceHelper.ReadServiceData(_service, docInfo);
			return !docInfo.IsBrandNew;
		}

		public BasketData GetLastNonEmptyBasket()
		{
			// Keeps a running winner among non-empty baskets by LastTimeStamp, and the last
			// element is the newest overall. On equal timestamps the later basket in the list
			// wins. With no non-empty basket the result is null.
			var res = _baskets
				.Where(x => x.Count() > 0)
				.Select(x => new { x, ts = x.LastTimeStamp() })
				.Scan((x1, x2) => x1.ts > x2.ts ? x1 : x2)
				.LastOrDefault();

            if (res != null)
            {
                return res.x;
            }

            return null;
		}

		public static BasketTarget SchemaToTarget(SchemaType schemaType)
		{
			switch (schemaType)
			{
				case SchemaType.CashReceipt: return BasketTarget.Receipt;
				case SchemaType.Voucher: return BasketTarget.Voucher;
			}

			return BasketTarget.None;
		}

		public static SchemaType TargetToSchema(BasketTarget target)
		{
			switch (target)
			{
				case BasketTarget.Receipt: return SchemaType.CashReceipt;
				case BasketTarget.Voucher: return SchemaType.Voucher;
			}

			// Any target without a mapping, including None, gets SchemaType.Cofig.
			return SchemaType.Cofig;
		}

		private void ClearAllBaskets()
		{
			if (_baskets.Count == 0)
			{
				return;
			}

			_logger.Debug(string.Format("{0} baskets cleared", _baskets.Count));
			_baskets.Clear();
		}

		private void ProcessUnhold(REPLCommandProgress cmd)
		{
			long srcSID;
			long destSID;

			// For "unhold 42 Receipt" with ResultInfo "57", srcSID is 42 and destSID is 57, so
			// every basket with RefSID 42 moves to 57. Input with a missing or non-numeric ID is
			// ignored.
			var cmds = cmd.Command.Command.Split(' ');
			if (cmds.Length < 2)
			{
				return;
			}
			if (!long.TryParse(cmds[1], out srcSID))
			{
				return;
			}
			if (!long.TryParse(cmd.ResultInfo, out destSID))
			{
				return;
			}

			_baskets.Where(x => x.RefSID == srcSID).ForEach(x => x.UpdateSID(destSID));
		}

		private void ProcessSecurity()
		{
			// Baskets from another database are stale, so they are dropped and the stored ID
			// updated. Only baskets kept under an unchanged database receive ProcessSecurity.
			if (_dbID != _prefs.License.DatabaseID)
			{
				ClearAllBaskets();
				_dbID = _prefs.License.DatabaseID;
			}

			_baskets.ForEach(x => x.ProcessSecurity());
		}

        #region Private fields
		private readonly Logger _logger;

        private readonly List<BasketData> _baskets = new List<BasketData>();
        private readonly POSService _service;
		private readonly Preferences _prefs;
        private readonly ServiceDataCache _cache;
        private Guid _dbID;
        #endregion //Private fields
    }
}
