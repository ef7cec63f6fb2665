// Stands in for the app's server: account, register, cart, address book and wallet routes.

using Microsoft.AspNetCore.Http;

namespace TalroVia.Server
{
    public static partial class Routes
    {
        const string T = "true";

        static void TakeScore(User u, int score, PointTypes t, string desc)
        {
            int sc = Math.Min(score, u.Points);
            if (sc > 0) { u.Points -= sc; Store.AddRow(u.PointRows, t, -sc, desc); }
        }

        /// <summary>Balance payment (PayType 1): refused when the balance or the points are short.</summary>
        static void PayFromBalance(User u, double amount, int score, PointTypes t, string desc)
        {
            if (score > u.Points) throw new Err("积分不足");
            if (amount > u.Balance + 1e-9) throw new Err($"余额不足，当前余额{Num(u.Balance)}元");
            u.Balance -= amount;
            Store.AddRow(u.Moneys, t, -amount, desc);
            TakeScore(u, score, t, desc);
        }

        /// <summary>Outside billing (WeChat/Alipay): settles when one of the ids is marked paid.</summary>
        static void AwaitPay(Store s, Action settle, params string[] ids)
        {
            bool done = false;
            Action once = () => { if (!done) { done = true; settle(); } };
            foreach (var id in ids.Where(i => !string.IsNullOrEmpty(i)))
            {
                if (s.Paid.Contains(id)) { once(); return; }
                s.Pending[id] = once;
            }
        }

        static string PayQuery(Q q) => q.S.Paid.Contains(q["OId"] ?? "") ? "true" : "false";

        static void SetDefault(User u, BaseDto a)
        {
            if (a.Qty == 1 || u.Addresses.All(o => o.Qty != 1)) foreach (var o in u.Addresses) o.Qty = o == a ? 1 : 0;
        }

        static BaseDto AddrAt(Q q)
        {
            int i = q.Int("index", -1);
            if (i < 0 || i >= q.Me.Addresses.Count) throw new Err("地址不存在");
            return q.Me.Addresses[i];
        }

        static void MapAccount(WebApplication app, Store s)
        {
            const string A = "/api/Account/";
            R(app, s, A + "GetAdsInfo", q => s.Ads);
            R(app, s, A + "GetMyValues", q =>
            {
                var u = q.Me;
                return new[]
                {
                    u.Name, Num(u.Balance), u.Points.ToString(), Num(u.Bonus), s.VersionCode.ToString(), u.IsPoster.ToString(), s.CartMax.ToString(), u.Id.ToString(),
                    Num(s.ScoreRate), "邀请您开店", "一起来拜托啦开店赚钱", "好物分享", "我在拜托啦买到了好东西", "", "", "农家乐邀请", "来农庄住几天，体验田园生活"
                };
            });
            R(app, s, A + "ClearShareRate", q => { q.Me.ShareRate = 0; return T; });
            R(app, s, A + "GetShareRate", q =>
            {
                var u = q.Me;
                u.ShareRate = Math.Min(50, u.ShareRate + (q.Bool("isFirst") == true ? 10 : 5));
                return u.ShareRate.ToString();
            });
            R(app, s, A + "UploadLoc", q => { q.Me.LastLoc = q.Obj<LbsPostion>(); return T; });
            R(app, s, A + "GetMyShop", q => s.Shops.FirstOrDefault(o => o.Code == q.Me.ShopCode) ?? new EcDto());

            // cart
            R(app, s, A + "GetMyCarts", q => q.Me.Cart);
            Func<Q, object> upsert = q =>
            {
                var d = q.Obj<EcDto>();
                var cart = q.Me.Cart;
                int i = cart.FindIndex(o => o.Id == d.Id);
                if (string.IsNullOrEmpty(d.Id) || !s.Goods.Any(g => g.Id == d.Id)) throw new Err("商品不存在");
                if (d.Qty <= 0) throw new Err("数量无效");
                if (i < 0 && cart.Count >= s.CartMax) throw new Err("购物车已满");
                if (i < 0) cart.Add(d); else cart[i] = d;
                return T;
            };
            R(app, s, A + "AddCartItem", upsert);
            R(app, s, A + "UpdateCartItem", upsert);
            R(app, s, A + "DeleteCartItems", q =>
            {
                var ids = (q["sIdList"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                q.Me.Cart.RemoveAll(o => ids.Contains(o.Id));
                return T;
            });

            // address book: stable order, at most 10, one default (Qty 1)
            R(app, s, A + "GetAddressItems", q => q.PageOf(q.Me.Addresses));
            R(app, s, A + "AddAddressItem", q =>
            {
                var u = q.Me;
                if (u.Addresses.Count >= 10) throw new Err("最多保存10个地址");
                var a = q.Obj<BaseDto>();
                if (string.IsNullOrEmpty(a.Name) || string.IsNullOrEmpty(a.Code)) throw new Err("请填写收货人和电话");
                a.Id = s.NextId("A");
                u.Addresses.Add(a);
                SetDefault(u, a);
                return T;
            });
            R(app, s, A + "UpdateAddressItem", q =>
            {
                var old = AddrAt(q);
                var a = q.Obj<BaseDto>();
                a.Id = old.Id;
                if (old.Qty == 1 && a.Qty != 1) a.Qty = 1;
                q.Me.Addresses[q.Me.Addresses.IndexOf(old)] = a;
                SetDefault(q.Me, a);
                return T;
            });
            R(app, s, A + "RemoveAddressItem", q =>
            {
                var u = q.Me;
                var a = AddrAt(q);
                u.Addresses.Remove(a);
                if (a.Qty == 1 && u.Addresses.Count > 0) u.Addresses[0].Qty = 1;
                return T;
            });

            // passwords, register, third-party login
            R(app, s, A + "ChangeMyPwd", q =>
            {
                var u = q.Me;
                if (u.Pwd != q["oldPwd"]) throw new Err("原密码错误");
                if ((q["newPwd"] ?? "").Length < 6) throw new Err("新密码至少6位");
                u.Pwd = q["newPwd"];
                return T;
            });
            R(app, s, A + "FindPwd", q =>
            {
                var u = s.Users.FirstOrDefault(o => o.Phone == q["Id"]?.Trim()) ?? throw new Err("该手机号未注册");
                u.Pwd = s.Digits(6);
                s.SendSms(u.Phone, "您的新密码是" + u.Pwd);
                return T;
            });
            R(app, s, A + "ValidateCode", q =>
            {
                var code = s.Digits(4);
                s.Captchas[q["key"] ?? ""] = code;
                return Results.Bytes(Captcha(code), "image/bmp");
            });
            R(app, s, A + "SendCode", q =>
            {
                string phone = q["phone"]?.Trim(), key = q["key"] ?? "";
                if (string.IsNullOrEmpty(phone) || phone.Length != 11 || !phone.All(char.IsDigit)) throw new Err("手机号格式不正确");
                if (!s.Captchas.TryGetValue(key, out var pic) || pic != q["picCode"]) throw new Err("图片验证码错误");
                s.Captchas.Remove(key);
                s.SmsCodes[phone] = s.Digits(6);
                s.SendSms(phone, "您的验证码是" + s.SmsCodes[phone]);
                return T;
            });
            R(app, s, A + "Regist", q =>
            {
                var r = q.Obj<RegistInfo>();
                if (string.IsNullOrEmpty(r.Phone) || s.Users.Any(o => o.Phone == r.Phone)) throw new Err("该手机号已注册");
                if (!s.SmsCodes.TryGetValue(r.Phone, out var c) || c != r.Code) throw new Err("短信验证码错误");
                if ((r.Pwd ?? "").Length < 6) throw new Err("密码至少6位");
                if (r.Pwd != r.ConfirmPwd) throw new Err("两次密码不一致");
                s.SmsCodes.Remove(r.Phone);
                var u = s.NewUser(r.Phone, r.Pwd, r.Phone.Substring(0, 3) + "****" + r.Phone.Substring(7));
                var refUser = s.Users.FirstOrDefault(o => o.Id.ToString() == q["ReferralCode"] && o != u);
                if (refUser != null) { refUser.Bonus += 5; Store.AddRow(refUser.BonusRows, PointTypes.Referral, 5, "推荐注册 " + u.Name); }
                return T;
            });
            R(app, s, A + "ThirdPlatformLogin", q =>
            {
                var d = q.Obj<BaseDto>();
                return s.Binds.TryGetValue(d.Code + ":" + d.Id, out var u) ? new BaseDto { Name = u.Phone, Code = s.NewToken(u) } : new BaseDto();
            });
            R(app, s, A + "ThirdPlatformBind", q =>
            {
                var d = q.Obj<BaseDto>();
                var u = q.User ?? (d.Name != null && s.Tokens.TryGetValue(d.Name, out var t) ? t : null) ?? throw new Err(401, "请先登录");
                if (string.IsNullOrEmpty(d.Id) || string.IsNullOrEmpty(d.Code)) throw new Err("绑定信息不完整");
                if (s.Binds.TryGetValue(d.Code + ":" + d.Id, out var b) && b != u) throw new Err("该账号已绑定其他用户");
                s.Binds[d.Code + ":" + d.Id] = u;
                return T;
            });

            // wallet
            R(app, s, A + "RegMoneyCard", q =>
            {
                var u = q.Me;
                var d = q.Obj<BaseDto>();
                if (string.IsNullOrEmpty(d.Name) || string.IsNullOrEmpty(d.Code) || string.IsNullOrEmpty(d.Desc)) throw new Err("请填写完整的银行卡信息");
                if (d.Qty <= 0) throw new Err("提现金额无效");
                if (d.Qty > u.Balance) throw new Err($"提现金额超过余额{Num(u.Balance)}元");
                u.Balance -= d.Qty;
                Store.AddRow(u.Moneys, PointTypes.TiXian, -d.Qty, $"提现到{d.Desc}({d.Code})");
                u.LastCard = new BaseDto { Name = d.Name, Code = d.Code, Desc = d.Desc, Qty = d.Qty };
                return T;
            });
            R(app, s, A + "GetMyLastMoneyOut", q => q.Me.LastCard);
            R(app, s, A + "GetMyMoneys", q => q.PageOf(q.Me.Moneys));
            R(app, s, A + "GetMyPoints", q => q.PageOf(q.Me.PointRows));
            R(app, s, A + "GetMyBonus", q => q.PageOf(q.Me.BonusRows));
        }
    }
}
