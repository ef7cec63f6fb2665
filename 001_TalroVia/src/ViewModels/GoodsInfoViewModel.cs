/*
 * Shapes one goods record into the data a detail page binds to. Setting Model builds the image
 * collections from it: carousel pairs with key and value swapped, detail images paired with a
 * measured size, and poor-family image pairs. The remaining getters format single model fields
 * into flags and display text. The constructor starts a one-second countdown timer for group sales
 * and builds a share command that sends the first carousel image and the constructor's model to a
 * share popup.
 */
using System;
using System.Collections.Generic;
using AsNum.XFControls;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;
using Caliburn.Micro.Xamarin.Forms;
using Caliburn.Micro;
using TalroVia.Services;
using TalroVia.Service.Entity;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.PerResolve)]
    public class GoodsInfoViewModel : BaseVM<EcDto>, ISelectable
    {

        public override string Title
        {
            get
            {
                return "详情";
            }
        }

        public override EcDto Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // Each Imgs entry takes the item's Value as its Key and the item's Key as its
                // Value. ShareViewCmd later uses that Key as the image to share.
                if (Model != null && Model.Items != null)
                {
                    Imgs = Model.Items.Select(item => new KeyValuePair<string, string>(item.Value, item.Key));
                    // On Android a single carousel image is duplicated, giving two identical
                    // entries. Other platforms keep the one entry.
                    if (Imgs.Count() == 1 && Xamarin.Forms.Device.OS == TargetPlatform.Android)
                    {
                        var imgs = Imgs.ToList();
                        imgs.Add(Imgs.FirstOrDefault());
                        Imgs = imgs;
                    }
                }
                // Each detail image's Value is parsed as a URI, so a malformed one throws. The
                // image is measured through the platform IDevice service, and its width and height
                // go into an LbsPostion whose Addr holds the item's Key. DetailImgs is created
                // only when the first entry arrives, so it stays null when there are no detail
                // images.
                if (Model != null && Model.DetailImgs != null)
                {
                    foreach (var item in Model.DetailImgs)
                    {
                        var x = Xamarin.Forms.ImageSource.FromUri(new Uri(item.Value));
                        if (DetailImgs == null)
                            DetailImgs = new List<KeyValuePair<LbsPostion, string>>();
                        var size = Xamarin.Forms.DependencyService.Get<IDevice>().GetImageSize(item.Value);
                        var pos = new LbsPostion(size.Width, size.Height) { Addr = item.Key };
                        DetailImgs.Add(new KeyValuePair<LbsPostion, string>(pos, item.Value));
                    }
                }
                if (Model != null && Model.PoorFamilyImgs != null)
                {
                    PoorFamilyImgs = Model.PoorFamilyImgs.Select(item => new KeyValuePair<string, string>(item.Value, item.Key));
                }
                // IsYF reads Model.Checked, so it is announced again after every model change.
                NotifyOfPropertyChange(() => IsYF);
            }
        }

        public bool IsYF
        {
            get { return !this.Model.Checked; }
        }

        public string ShowGroupStopDate { get; set; }

        public bool IsFreePost
        {
            get
            {
                // A FreePost of zero or more counts as free post; only a negative value means
                // none.
                if (!(Model.FreePost < 0))
                    return true;
                return false;
            }
        }

        public string FreePostDesc
        {
            get
            {
                // A positive threshold such as 99 gives "满99包邮". Zero gives the nationwide
                // free-post text.
                if (Model.FreePost > 0)
                    return "满" + Model.FreePost + "包邮";
                return "全国包邮";
            }
        }

        public string QtyDesc
        {
            get
            {
                // A Qty of zero or less shows the out-of-stock text instead of a count.
                if (Model.Qty > 0)
                    return "库存量:" + Model.Qty;
                return "暂时无货";
            }
        }

        public bool CanShade
        {
            get
            {
                // True only when PoorFamilyImgs exists and holds zero or one entry.
                return Model.PoorFamilyImgs != null && !(Model.PoorFamilyImgs.Count > 1);
            }
        }

        public string ID { get; set; }

        IEnumerable<KeyValuePair<string, string>> _Imgs;
        public IEnumerable<KeyValuePair<string, string>> Imgs
        {
            get
            {
                return _Imgs;
            }
            set
            {
                _Imgs = value;
                NotifyOfPropertyChange(() => Imgs);
            }
        }
        public List<KeyValuePair<LbsPostion, string>> DetailImgs { get; set; }

        public int DetailHeight
        {
            get
            {
                // Adds the Latitude of every stored position, truncating each one. For example,
                // 300.7 and 200.6 give 300 + 200 = 500, not 501. With no detail images the result
                // is 0.
                int h = 0;
                if (DetailImgs != null)
                {
                    foreach (var item in DetailImgs)
                    {
                        h += (int)item.Key.Latitude;
                    }
                }
                return h;
            }
        }

        public bool HasSendService
        {
            get
            {
                return !string.IsNullOrEmpty(Model.SendService);
            }
        }

        public bool HasHelpDesk
        {
            get
            {
                return !string.IsNullOrEmpty(Model.HelpDesk);
            }
        }

        IEnumerable<KeyValuePair<string, string>> _PoorFamilyImgs;

        public IEnumerable<KeyValuePair<string, string>> PoorFamilyImgs
        {
            get { return _PoorFamilyImgs; }
            set
            {
                _PoorFamilyImgs = value;
                NotifyOfPropertyChange(() => PoorFamilyImgs);
            }
        }

        /// <summary>
        /// Set when the goods page closes; the countdown stops at its next tick.
        /// </summary>
        public bool Closed { get; set; }

        public bool IsSelected { get; set; }
        public ICommand SelectedCommand { get; set; }
        public ICommand UnSelectedCommand { get; set; }

        public GoodsInfoViewModel(EcDto modelX)
        {
            // Model is assigned first so the image collections exist before the share command
            // reads Imgs.
            Model = modelX;
            // Returning false ends the timer for good, so it stops on the first tick where
            // IsGroupSales is false, the page is closed or the stop date is reached (showing 0).
            // For example, 1 day, 2 h, 3 min and 4 s left shows "还剩:1天2时3分4秒".
            Device.StartTimer(new TimeSpan(0, 0, 1), () =>
            {
                if (Model.IsGroupSales && !Closed)
                {
                    var now = DateTime.Now;
                    var time = Model.GroupStopDate > now ? Model.GroupStopDate - now : TimeSpan.Zero;
                    ShowGroupStopDate = string.Format("还剩:{0}天{1}时{2}分{3}秒", time.Days, time.Hours, time.Minutes, time.Seconds);
                    NotifyOfPropertyChange(() => ShowGroupStopDate);
                    return time > TimeSpan.Zero;
                }
                return false;
            });
            ShareViewCmd = new Command(() =>
            {
                // Gives null when Imgs was never set. An empty Imgs also gives null, because its
                // default pair has a null Key.
                var img = Imgs?.FirstOrDefault().Key;
                // Passes the constructor argument modelX, so a later change to Model does not
                // change what is shared.
                PopupHelper.PopupAsync(new GoodsShareViewModel(modelX, img), null, true);
            });
        }

        public ICommand ShareViewCmd { get; }

    }
}
