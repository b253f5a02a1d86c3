/*
 * Shows the rewards a sale can redeem and reports which one was chosen and whether to redeem it.
 * The constructor reads the Enabled flag from the input parameters and parses Reward elements from
 * the service's inputBox XML into RewardInfo objects. When rewards are enabled, the first reward
 * that is not disabled is preselected. Parameters returns the SID of the first selected reward and
 * the dialog result, and Choices offers Redeem Now only when rewards are enabled.
 */
using Intuit.LORVIVIO.QBPOSInterop;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace QBPOSShell.ViewModel.Sale
{
    internal class SaleItemRedeemRewardVM : InputVM
    {
        private readonly POSService _posService;

        internal Dictionary<string, string> ReadInputParameters;


        public ObservableCollection<RewardInfo> Rewards { get; private set; }

        public SaleItemRedeemRewardVM(POSService posService)
        {
            _posService = posService;

            ReadInputParameters = InputParameters(_posService);
            // Enabled is true only when the key is present and its value is "True", compared
            // without regard to case.
            IsRewardsEnabled = ReadInputParameters.ContainsKey("Enabled") && ReadInputParameters["Enabled"].Equals("True", StringComparison.OrdinalIgnoreCase);

            Rewards = new ObservableCollection<RewardInfo>();

            XElement root = XElement.Parse(posService.RESTQuery("inputBox/"));
            var options = root.Elements("Reward");
            if (options != null)
            {
                bool isanyrewardselected = false;
                foreach (var el in options)
                {
                    if (el == null) continue;

                    RewardInfo Reward = new RewardInfo();
                    XElement data = el.Element("SID");
                    // A missing child element becomes an empty string, so every reward has
                    // non-null text.
                    Reward.SID = data != null ? data.Value : "";
                    data = el.Element("Description");
                    Reward.Description = data != null ? data.Value : "";
                    data = el.Element("Info");
                    Reward.Info = data != null ? data.Value : "";
                    data = el.Element("Disabled");
                    // Disabled needs an exact, case-sensitive "True"; a missing element means the
                    // reward is enabled.
                    Reward.Disabled = data != null ? data.Value.Equals("True") : false;
                    // Example: with rewards [disabled, enabled, enabled], only the second one is
                    // selected; when rewards are off, none is selected.
                    Reward.IsSelected = ((IsRewardsEnabled == true) && (Reward.Disabled == false) && (isanyrewardselected == false));

                    if (Reward.IsSelected == true)
                    {
                        isanyrewardselected = true;
                    }


                    Rewards.Add(Reward);
                }
            }
        }

        public override IEnumerable<Tuple<string, string>> Parameters()
        {
            // Returns an empty SID when nothing is selected.
            yield return Tuple.Create("SID", selectedSID());
            yield return Tuple.Create("Redeem(Yes,No,Close)", Result);
        }

        public bool IsRewardsEnabled { get; set; }

        private string selectedSID()
        {
            RewardInfo rewardInfo = Rewards.Where(x => x.IsSelected == true).FirstOrDefault();
            if (rewardInfo == null)
                return "";

            return rewardInfo.SID;
        }

        public override IEnumerable<InputChoice> Choices()
        {
            List<InputChoice> newlist = new List<InputChoice>();

            // The Result strings No, Yes and Close match the values named in the Redeem parameter
            // key.
            newlist.Add(new InputChoice { Caption = "Save for Later", Result = "No" });

            if (IsRewardsEnabled == true)
            {
                newlist.Add(new InputChoice { Caption = "Redeem Now", Result = "Yes", IsDefault = true });
            }

            newlist.Add(new InputChoice { Caption = "Close", Result = "Close", IsCancel = true });

            return newlist;
        }
    }

    /// <summary>
    /// Only IsSelected is a dependency property, so it is the only member a binding is notified
    /// about; the other properties are plain values set once while parsing.
    /// </summary>
    public class RewardInfo : DependencyObject
    {
        public string SID { get; set; }
        public bool Disabled { get; set; }
        public string Description { get; set; }
        public string Info { get; set; }

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(RewardInfo), new FrameworkPropertyMetadata(false));
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }


    }
}
