// Stands in for the app's server: farm rooms and land orders, courier orders (拜托送), Alipay notify/sign,
// and the parcel-tracking API KdApiHelper calls: /api/dist or /Ebusiness/EbusinessOrderHandle.aspx, form or query
// RequestType 2002 identify / 1008 subscribe / other = trace list, LogisticCode + ShipperCode plain or in RequestData JSON.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace TalroVia.Server
{
    public static partial class Routes
    {
        static FarmLand MyLandOrder(Q q, string id)
        {
            var o = q.S.LandOrders.FirstOrDefault(x => x.Id == id) ?? throw new Err(404, "订单不存在");
            if (o.RenterId != q.Me.Id.ToString()) throw new Err(403, "无权操作此订单");
            return o.Tag == 0 ? o : throw new Err("订单已支付");
        }

        static void LandPaid(Store s, FarmLand o, User u, bool takeScore)
        {
            if (o.Tag != 0) return;
            if (takeScore) TakeScore(u, o.Score, PointTypes.LandOrder, "预订抵扣 " + o.Title);
            o.Tag = 6;
            var room = s.Rooms.FirstOrDefault(r => r.Id == o.Desc);
            if (room != null) { room.SaleCount++; room.SaleAmount += o.Price; }
        }

        static SendRec Send(Q q, string id) => q.Me != null ? q.S.Sends.FirstOrDefault(r => r.Order.Id == id) ?? throw new Err(404, "订单不存在") : null;

        static readonly (string Re, string Code, string Name)[] Carriers =
        {
            (@"^SF\d{10,13}$", "SF", "顺丰速运"), (@"^YT\d{10,15}$", "YTO", "圆通速递"), (@"^JD[A-Z0-9]{10,15}$", "JD", "京东物流"),
            (@"^[A-Z]{2}\d{9}[A-Z]{2}$", "EMS", "EMS"), (@"^\d{12}$", "ZTO", "中通快递"), (@"^\d{12}$", "STO", "申通快递"), (@"^\d{13}$", "YD", "韵达速递"),
        };

        static object Kd(Q q)
        {
            var s = q.S;
            var j = q["RequestData"] is string rd ? JObject.Parse(rd) : null;
            string code = ((string)j?["LogisticCode"] ?? q["LogisticCode"])?.Trim().ToUpperInvariant(), shipper = (string)j?["ShipperCode"] ?? q["ShipperCode"];
            if (string.IsNullOrEmpty(code)) throw new Err("LogisticCode is required");
            var known = s.EcOrders.SelectMany(o => o.Expresses ?? new List<Ec_Express>()).Concat(s.Sends.SelectMany(r => r.Order.Expresses ?? new List<Ec_Express>()))
                .Where(e => e.LogisticCode?.ToUpperInvariant() == code && !string.IsNullOrEmpty(e.ShipperCode)).Select(e => new { e.ShipperCode, ShipperName = e.ShipperName ?? e.ShipperCode });
            var shippers = known.Concat(Carriers.Where(c => Regex.IsMatch(code, c.Re)).Select(c => new { ShipperCode = c.Code, ShipperName = c.Name }))
                .GroupBy(x => x.ShipperCode).Select(g => g.First()).ToList();
            shipper ??= shippers.FirstOrDefault()?.ShipperCode;
            const string biz = "1000001";
            switch (q["RequestType"])
            {
                case "2002":
                    return new { EBusinessID = biz, LogisticCode = code, Success = shippers.Count > 0, Code = shippers.Count > 0 ? 100 : 201, Shippers = shippers };
                case "1008":
                    bool ok = shipper != null;
                    if (ok) s.Subscriptions.Add(shipper + ":" + code);
                    return new { EBusinessID = biz, UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Success = ok, Reason = ok ? null : "无法识别快递公司", EstimatedDeliveryTime = ok ? DateTime.Now.AddDays(3).ToString("yyyy-MM-dd HH:mm:ss") : null };
                default:
                    var tr = s.Traces.TryGetValue(code, out var l) ? l : new List<Trace>();
                    return new Ec_Express
                    {
                        EBusinessID = biz, ShipperCode = shipper, ShipperName = shippers.FirstOrDefault(x => x.ShipperCode == shipper)?.ShipperName, LogisticCode = code,
                        Success = tr.Count > 0, Reason = tr.Count > 0 ? null : "暂无轨迹信息", State = tr.Count == 0 ? "0" : tr[0].AcceptStation.Contains("签收") ? "3" : "2", Traces = tr
                    };
            }
        }

        static void MapLand(WebApplication app, Store s)
        {
            R(app, s, "/api/land/GetList", q =>
            {
                string grp = q["groupId"];
                int type = q.Int("type", -1);
                return q.PageOf(s.Rooms.Where(r => r.Tag == 1 && (grp == null || r.Name == grp) && (type < 0 || r.ManageType == type)));
            });
            R(app, s, "/api/land/GetFarms", q =>
            {
                string p = q["province"], c = q["city"];
                return q.PageOf(s.Farms.Where(f => (p == null || (f.Loc.Province ?? "").Contains(p)) && (c == null || (f.Loc.City ?? "").Contains(c) || (f.Loc.District ?? "").Contains(c))));
            });

            const string L = "/api/LandOrder/";
            R(app, s, L + "Add", q =>
            {
                var u = q.Me;
                var b = q.Obj<FarmLand>();
                var room = s.Rooms.FirstOrDefault(r => r.Id == b.Desc) ?? throw new Err("房间不存在");
                if (b.Qty <= 0) throw new Err("租期无效");
                var start = b.StartT ?? DateTime.Today.AddHours(14);
                var end = b.EndT ?? (room.ManageType == 0 ? start.AddDays(b.Qty) : start.AddMonths(b.Qty));
                if (s.LandOrders.Any(o => o.Desc == room.Id && o.Tag == 6 && o.StartT < end && start < o.EndT)) throw new Err("该时段已被预订");
                if (b.Score > u.Points) throw new Err("积分不足");
                var o = Clone(room);
                o.Id = s.NextId("R"); o.Desc = room.Id; o.MId = b.MId; o.OId = b.OId; o.PayType = b.PayType; o.Qty = b.Qty; o.StartT = start; o.EndT = end;
                o.Price = b.Price > 0 ? b.Price : room.Rental * b.Qty; o.Price2 = b.Price2; o.Score = b.Score; o.ShareRate = b.ShareRate;
                o.RenterId = u.Id.ToString(); o.Tag = 0; o.UpT = DateTime.Now;
                if (b.PayType == 1) { PayFromBalance(u, o.Price, o.Score, PointTypes.LandOrder, "预订 " + room.Title); LandPaid(s, o, u, false); }
                else AwaitPay(s, () => LandPaid(s, o, u, true), o.OId, o.MId);
                s.LandOrders.Add(o);
                return JsonConvert.SerializeObject(new { o.Id });
            });
            R(app, s, L + "ReGoMyCartPay", q =>
            {
                var o = MyLandOrder(q, q["Id"]);
                PayFromBalance(q.Me, o.Price, o.Score, PointTypes.LandOrder, "预订 " + o.Title);
                o.PayType = 1;
                LandPaid(s, o, q.Me, false);
                return T;
            });
            Func<Q, object> rego = q =>
            {
                var o = MyLandOrder(q, q["Id"]);
                o.OId = q["OId"] ?? o.OId; o.MId = q["MId"] ?? o.MId;
                AwaitPay(s, () => LandPaid(s, o, q.Me, true), o.OId, o.MId);
                return T;
            };
            R(app, s, L + "ReGoWeiXinPay", rego);
            R(app, s, L + "ReGoAliPay", rego);
            R(app, s, L + "PayQuery", PayQuery);
            R(app, s, L + "AliPayQuery", PayQuery);
            R(app, s, L + "GetMyList", q =>
            {
                var id = q.Me.Id.ToString();
                int st = q.Int("status", -1);
                return q.PageOf(Enumerable.Reverse(s.LandOrders).Where(o => o.RenterId == id && (st < 0 || o.Tag == st)));
            });

            R(app, s, "/AliPayNotify/SignString", q => Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(q["content"] ?? ""))));
            R(app, s, "/AliPayNotify/AliPayOK", q =>
            {
                if ((q["trade_status"] ?? "TRADE_SUCCESS") is "TRADE_SUCCESS" or "TRADE_FINISHED") s.MarkPaid(q["out_trade_no"]);
                return "success";
            });
            R(app, s, "/api/dist", Kd);
            R(app, s, "/Ebusiness/EbusinessOrderHandle.aspx", Kd);
        }

        static void MapSenders(WebApplication app, Store s)
        {
            const string S = "/api/Senders/";
            R(app, s, S + "Add", q =>
            {
                var u = q.Me;
                var b = q.Obj<Order>();
                // an order that already has an Id is paid again (retry after a failed payment)
                var r = string.IsNullOrEmpty(b.Id) ? null : Send(q, b.Id);
                if (r != null && r.Sender != u) throw new Err(403, "无权操作此订单");
                var o = r?.Order ?? b;
                if (o.Status.HasFlag(OrderStatus.Paied)) throw new Err("订单已支付");
                if (r == null)
                {
                    if (string.IsNullOrEmpty(o.FromTel) || string.IsNullOrEmpty(o.ToTel)) throw new Err("请填写寄件人和收件人电话");
                    if (o.Score > u.Points) throw new Err("积分不足");
                    o.Id = s.NextId("D"); o.OrderNO = "BT" + DateTime.Now.ToString("yyMMddHHmmss") + s.Digits(2); o.UpT = DateTime.Now; o.Status = OrderStatus.New; o.OkT = null;
                    o.Expresses ??= new List<Ec_Express>();
                    if (o.Price2 <= 0) o.Price2 = o.Price;
                    // the service point's rates for what the courier may add later (RequestDPrice)
                    var sp = s.ServicePoints.FirstOrDefault(p => p.Id == o.ExpressId) ?? throw new Err("请选择服务点");
                    o.FPrice = sp.Price; o.CPrice = sp.PostPrice; o.HasSb3 = true; o.Sb3Name = sp.Title; o.Sb3Tel = sp.Code;
                }
                o.PayType = b.PayType; o.OId = b.OId; o.PayOId = b.PayOId;
                if (o.PayType == 1) { PayFromBalance(u, (double)o.Price2, o.Score, PointTypes.Order, "拜托送 " + o.OrderNO); o.Status = OrderStatus.Paied; }
                else AwaitPay(s, () => { if (o.Status.HasFlag(OrderStatus.Paied)) return; o.Status |= OrderStatus.Paied; TakeScore(u, o.Score, PointTypes.Order, "拜托送 " + o.OrderNO); }, o.OId, o.PayOId);
                if (r != null) return JsonConvert.SerializeObject(new { o.Id, o.OrderNO });
                r = new SendRec { Order = o, Sender = u, PickCode = s.Digits(6), FinishCode = s.Digits(6) };
                s.Sends.Add(r);
                s.SendSms(o.FromTel, $"订单{o.OrderNO}取件码{r.PickCode}");
                s.SendSms(o.ToTel, $"订单{o.OrderNO}收货码{r.FinishCode}");
                return JsonConvert.SerializeObject(new { o.Id, o.OrderNO });
            });
            R(app, s, S + "GetList", q =>
            {
                var u = q.Me;
                int st = q.Int("status");
                bool open(SendRec r) => u.IsPoster && r.Courier == null && r.Order.Status.HasFlag(OrderStatus.Paied);
                return q.PageOf(Enumerable.Reverse(s.Sends).Where(r => (r.Sender == u || r.Courier == u || open(r)) && ((int)r.Order.Status & st) == st).Select(r => r.Order));
            });
            R(app, s, S + "PickGood", q =>
            {
                var d = q.Obj<BaseDto>();
                var r = Send(q, d.Id);
                var o = r.Order;
                if (o.Status.HasFlag(OrderStatus.Picked)) throw new Err("该订单已取货");
                if (d.Code?.Trim() != r.PickCode) throw new Err("取货码错误");
                o.Status |= OrderStatus.Geted | OrderStatus.Picked;
                o.GetT = DateTime.Now;
                r.Courier = q.Me;
                if (d.Loc != null) q.Me.LastLoc = d.Loc;
                return T;
            });
            R(app, s, S + "FinishGood", q =>
            {
                var d = q.Obj<BaseDto>();
                var r = Send(q, d.Id);
                var o = r.Order;
                if (!o.Status.HasFlag(OrderStatus.Picked)) throw new Err("该订单尚未取货");
                if (r.Courier != q.Me) throw new Err(403, "只有取货人可以确认送达");
                if (o.Status.HasFlag(OrderStatus.Deliveried)) throw new Err("该订单已送达");
                if (d.Code?.Trim() != r.FinishCode) throw new Err("收货码错误");
                foreach (var e in o.Expresses.Where(e => e.ShipperCode == d.Name)) e.Success = true;
                o.Status |= OrderStatus.Deliveried;
                o.OkT = DateTime.Now;
                if (d.Loc != null) q.Me.LastLoc = d.Loc;
                return T;
            });
            R(app, s, S + "AddExpress", q =>
            {
                var e = q.Obj<Ec_Express>();
                var r = Send(q, e.OrderCode);
                if (r.Sender != q.Me && r.Courier != q.Me && r.Courier != null) throw new Err(403, "无权操作此订单");
                r.Order.Expresses = r.Order.Expresses.Append(e).ToList();
                return T;
            });
            R(app, s, S + "RequestDPrice", q =>
            {
                var b = q.Obj<Order>();
                var o = Send(q, b.Id).Order;
                if (o.DPricePayFlag == 1) throw new Err("差价已支付");
                if (b.CusDPrice > 0 && string.IsNullOrEmpty(b.CusDPriceDesc)) throw new Err("请输入自定义加价理由！");
                double total = o.FPrice * b.AddCount + o.CPrice * b.Weight + b.FarAddPrice + b.CusDPrice;
                if (total <= 0) throw new Err("无效的差价总额，请确认后再试！");
                o.AddCount = b.AddCount; o.Weight = b.Weight; o.FarAddPrice = b.FarAddPrice; o.CusDPrice = b.CusDPrice; o.CusDPriceDesc = b.CusDPriceDesc;
                o.TotalDPrice = total;
                o.DPricePayFlag = 0;
                return T;
            });
            R(app, s, S + "PayDPrice", q =>
            {
                var b = q.Obj<Order>();
                var o = Send(q, b.Id).Order;
                if (o.TotalDPrice <= 0) throw new Err("没有待支付的差价");
                if (o.DPricePayFlag == 1) throw new Err("差价已支付");
                void paid() { o.DPricePayFlag = 1; o.Price2 += (decimal)o.TotalDPrice; }
                if (b.PayType == 1) { PayFromBalance(q.Me, o.TotalDPrice, 0, PointTypes.Order, "补差价 " + o.OrderNO); paid(); }
                else { o.DMId = b.DMId; o.DOId = b.DOId; AwaitPay(s, paid, o.DOId, o.DMId); }
                return T;
            });
            foreach (var n in new[] { "PayQuery", "AliPayQuery", "DPayQuery", "AliDPayQuery" }) R(app, s, S + n, PayQuery);
        }
    }
}
