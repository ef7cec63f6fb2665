/*
 * Loads pages of comments for the item whose ID is set, filtered by the level in Group.Key.
 * Setting Group reruns RefreshCmd so the list reloads for the new level. When the unfiltered level
 * 0 is loaded, the first item's Id carries comma-separated counts that become the Groups labels
 * offered for filtering.
 */
using AppClient;
using AsNum.XFControls;
using Caliburn.Micro;
using TalroVia.Service.Entity;
using TalroVia.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace TalroVia.ViewModels
{
    [Regist(InstanceMode.Multi)]
    public class CommentListViewModel : ListBase<EcDto>, ISelectable
    {
        KeyValuePair<int, string> _group;
        public override string Title
        {
            get
            {
                return "评论";
            }
        }
        public string ID { get; set; }

        public Dictionary<int, string> Groups { get; set; }

        /// <summary>
        /// Key is the level sent as the query's level; 0 asks for all comments and also rebuilds
        /// Groups.
        /// </summary>
        public KeyValuePair<int, string> Group
        {
            get
            {
                return this._group;
            }
            set
            {
                // The field is stored before the refresh because GetDatas reads Group.Key to build
                // its request.
                this._group = value;
                this.RefreshCmd.Execute(null);
            }
        }



        protected override async Task<Tuple<bool, IEnumerable<EcDto>>> GetDatas(int page, string resUrl = "api/{0}/{1}", string baseUrl = null, string token = null)
        {

            // The login token is preferred; the temporary token is used while the login token is
            // empty.
            var api = new LbsApiBase(App.CurApp.baseUrl, string.IsNullOrEmpty(App.CurApp.Token) ? App.CurApp.TempToken : App.CurApp.Token);
            resUrl = string.Format("api/OrderEc/GetCmts?page={0}&pId={1}&level={2}", page, ID, Group.Key);
            var result = await api.Do<IEnumerable<EcDto>>(resUrl, true, null);

            if (string.IsNullOrEmpty(result.Item1) && result.Item2.Count() > 0)
            {
                if (Group.Key == 0)
                {
                    // For level 0 the first item's Id holds counts, e.g. "10,1,2,3,2,2" gives key
                    // 0 → 10, key 1 → 2+2 = 4, key 2 → 3, key 3 → 1+2 = 3.
                    var rangecount = result.Item2.FirstOrDefault().Id.Split(',');
                    if (rangecount.Length >= 6)
                    {
                        // A new dictionary replaces the old one, and Groups raises no change
                        // notice by itself, so the call below tells the view.
                        this.Groups = new Dictionary<int, string>();
                        this.Groups.Add(0, string.Format("全部({0})", rangecount[0]));
                        this.Groups.Add(1, string.Format("好评({0})", int.Parse(rangecount[4]) + int.Parse(rangecount[5])));
                        this.Groups.Add(2, string.Format("中评({0})", rangecount[3]));
                        this.Groups.Add(3, string.Format("差评({0})", int.Parse(rangecount[1]) + int.Parse(rangecount[2])));
                        this.NotifyOfPropertyChange(() => Groups);
                    }
                }
            }
            // Any error is treated as an expired token: it is dropped, a temporary token is
            // fetched, and the list is reloaded once; an error without a login token is returned.
            if (!string.IsNullOrEmpty(result.Item1))
            {
                var hadToken = !string.IsNullOrEmpty(App.CurApp.Token);
                PropertiesHelper.Remove(App.CurApp, "access_token");
                App.CurApp.Token = null;
                await App.CurApp.GetTempToken();

                if (hadToken) this.RefreshCmd.Execute(null);
            }
            // The flag is true only when no error message came back; the items are passed along
            // either way.
            return new Tuple<bool, IEnumerable<EcDto>>(string.IsNullOrEmpty(result.Item1), result.Item2);

        }

    }
}
