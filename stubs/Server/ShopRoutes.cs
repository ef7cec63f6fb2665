// Stands in for the app's server: catalogue, search, service points, EC orders and comments.

namespace TalroVia.Server
{
    public static partial class Routes
    {
        static double SalePrice(EcDto g) => g.PromotionalPrice > 0 ? g.PromotionalPrice : g.Price;

        static EcDto EcOrder(Q q, string id) => q.S.EcOrders.FirstOrDefault(o => o.Id == id) ?? throw new Err(404, "订单不存在");

        static EcDto MyEcOrder(Q q, string id)
        {
            var o = EcOrder(q, id);
            return q.S.EcBuyer[o.Id] == q.Me ? o : throw new Err(403, "无权操作此订单");
        }

        /// <summary>The orders of one checkout: their Ids joined by commas.</summary>
        static List<EcDto> MyEcOrders(Q q, string ids) => (ids ?? "").Split(',').Select(id => MyEcOrder(q, id)).ToList();

        static void EcPaid(EcDto o, User u)
        {
            if (o.Tag != 0) return;
            o.Tag = 1;
            TakeScore(u, o.Score, PointTypes.EcOrder, "订单抵扣 " + o.PId);
        }

        /// <summary>An order's price: its lines and delivery fee, less the points' worth and the share discount (rate %).</summary>
        static double EcPrice(Store s, double sub, double fee, int score, int rate) => Math.Max(0, Math.Round(sub + fee - score * s.ScoreRate - Math.Round(sub * rate / 100.0, 2), 2));

        static void MapShop(WebApplication app, Store s)
        {
            R(app, s, "/api/sku/GetList", q =>
            {
                string pid = q["pId"], type = q["type"], sub = q["sub"], grp = q["groupId"], key = q["keyStr"];
                int tag = q.Int("tag", 1);
                double x = q.Dbl("x"), y = q.Dbl("y");
                var l = s.Goods.Where(g => g.Tag == tag && (pid == null || g.PId == pid) && (type == null || g.Type == type) && (sub == null || g.Sub == sub)
                    && (grp == null || g.Code == grp || g.Title == grp) && (key == null || g.Name.Contains(key) || (g.Desc ?? "").Contains(key))
                    && (q.Bool("isPre") != true || g.Checked));
                if (pid == "生活超市") l = l.Where(g => (x != 0 || y != 0) && Km(x, y, g.Loc.Longitude, g.Loc.Latitude) <= 50);
                Func<EcDto, double> k = q["sort"] == "Price" ? SalePrice : g => g.N;
                return q.PageOf(q["sort"] == null ? l : q.Bool("isDescending") == true ? l.OrderByDescending(k) : l.OrderBy(k));
            });
            R(app, s, "/api/sku/Search", q =>
            {
                var key = q["keyStr"] ?? "";
                var shops = s.Shops.Where(o => o.Name.Contains(key) || o.PId.Contains(key)).Select(o => { var c = Clone(o); c.Checked = false; return c; });
                var goods = s.Goods.Where(g => g.Tag == 1 && (g.Name.Contains(key) || g.PId.Contains(key) || g.Title.Contains(key) || (g.Desc ?? "").Contains(key)))
                    .OrderByDescending(g => g.N).Select(g => { var c = Clone(g); c.Checked = true; return c; });
                return q.PageOf(shops.Concat(goods));
            });
            R(app, s, "/api/sku/GetOneByID", q => s.Goods.FirstOrDefault(g => g.Id == q["id"]) ?? throw new Err(404, "商品不存在"));
            R(app, s, "/api/sku/GetCatalogs", q =>
            {
                int level = q.Int("level", 3);
                return s.Catalogs.Where(c => level >= 3 || (level == 2 ? c.Sub != "小类" : string.IsNullOrEmpty(c.PId)));
            });
            R(app, s, "/api/shop/GetServices", q =>
            {
                string key = q["addrKey"], ex = q["expressid"];
                double x = q.Dbl("x"), y = q.Dbl("y");
                bool near = x != 0 || y != 0;
                return s.ServicePoints
                    .Where(p => key == null || new[] { p.Loc.City, p.Loc.District, p.Loc.Addr }.Any(v => !string.IsNullOrEmpty(v) && (v.Contains(key) || key.Contains(v))))
                    .Where(p => ex == null || p.Expresses.Any(e => e.ShipperCode == ex))
                    .OrderBy(p => near ? Km(x, y, p.Loc.Longitude, p.Loc.Latitude) : 0)
                    .Select(p => { var c = Clone(p); if (near) c.Loc.Distance = Num(Math.Round(Km(x, y, p.Loc.Longitude, p.Loc.Latitude), 1)); return c; }).ToList();
            });

            const string O = "/api/OrderEc/";
            R(app, s, O + "Add", q =>
            {
                var u = q.Me;
                var b = q.Obj<EcDto>();
                var lines = b.Data != null && b.Data.Count > 0 ? PbfHelper.DeSerialize<IEnumerable<EcDto>>(b.Data.Values.First())?.ToList()
                    : u.Cart.Where(c => string.IsNullOrEmpty(b.Title) || c.Code == b.Title).ToList();
                if (lines == null || lines.Count == 0) throw new Err("订单中没有商品");
                var goods = lines.Select(l => s.Goods.FirstOrDefault(g => g.Id == l.Id) ?? throw new Err("商品不存在：" + l.Name)).ToList();
                for (int i = 0; i < lines.Count; i++)
                {
                    if (lines[i].Qty <= 0) throw new Err("数量无效");
                    if (goods[i].Qty < lines[i].Qty) throw new Err(goods[i].Name + " 库存不足");
                }
                if (b.Score > u.Points) throw new Err("积分不足");
                var addr = !string.IsNullOrEmpty(b.Name) ? new BaseDto { Name = b.Name, Code = b.Tel, Loc = b.Loc } : u.Addresses.FirstOrDefault(a => a.Qty == 1) ?? throw new Err("请选择收货地址");
                // The cart may hold the goods of several shops: one order per shop, each with its own
                // delivery fee; the points used are shared out by amount.
                int rate = Math.Min(Math.Max(b.ShareRate, 0), u.ShareRate), scoreLeft = b.Score;
                double all = lines.Select((l, i) => SalePrice(goods[i]) * l.Qty).Sum();
                var shops = goods.Select(g => g.Code).Distinct().ToList();
                var orders = shops.Select(code =>
                {
                    var shop = s.Shops.First(o => o.Code == code);
                    var outLines = lines.Select((l, i) => (l, i)).Where(x => goods[x.i].Code == code).Select(x => new EcDto
                    {
                        Id = goods[x.i].Id, Name = goods[x.i].Name, Code = shop.Code, Price = SalePrice(goods[x.i]), Qty = x.l.Qty, Unit = goods[x.i].Items?.Values.FirstOrDefault(),
                        Price0 = shop.Price0, FreePost = shop.FreePost, IsFarmProduct = goods[x.i].IsFarmProduct, IsGroupSales = goods[x.i].IsGroupSales, SalerName = goods[x.i].SalerName
                    }).ToList();
                    double sub = outLines.Sum(l => l.Price * l.Qty), fee = shop.FreePost < 0 || sub < shop.FreePost ? shop.Price0 : 0;
                    int score = code == shops.Last() ? scoreLeft : (int)Math.Round(b.Score * sub / all);
                    scoreLeft -= score;
                    return new EcDto
                    {
                        Id = s.NextId("E"), PId = DateTime.Now.ToString("yyMMddHHmmss") + s.Digits(3), Title = shop.Code, Code = shop.Code, SalerName = shop.Name, CsTel = shop.Tel,
                        Name = addr.Name, Tel = addr.Code, Loc = addr.Loc, Desc = b.Desc, Tag = 0, Upt = DateTime.Now, N = outLines.Sum(l => l.Qty), Price0 = fee, Score = score,
                        Price = EcPrice(s, sub, fee, score, rate), ShareRate = rate,
                        IsFarmProduct = outLines.Any(l => l.IsFarmProduct), IsGroupSales = outLines.Any(l => l.IsGroupSales), Expresses = new List<Ec_Express>(),
                        Data = new Dictionary<string, byte[]> { [shop.Code] = PbfHelper.Serialize(outLines) }
                    };
                }).ToList();
                if (q.Int("payType", -1) == 1) { PayFromBalance(u, orders.Sum(o => o.Price), b.Score, PointTypes.EcOrder, "订单支付 " + string.Join(",", orders.Select(o => o.PId))); orders.ForEach(o => o.Tag = 1); }
                else AwaitPay(s, () => orders.ForEach(o => EcPaid(o, u)), q["OId"], q["MId"]);
                for (int i = 0; i < lines.Count; i++) { goods[i].Qty -= lines[i].Qty; goods[i].N += lines[i].Qty; }
                s.EcOrders.AddRange(orders);
                orders.ForEach(o => s.EcBuyer[o.Id] = u);
                return JsonConvert.SerializeObject(new { Id = string.Join(",", orders.Select(o => o.Id)) });
            });
            R(app, s, O + "ReGoMyPay", q =>
            {
                var b = q.Obj<EcDto>();
                var os = MyEcOrders(q, b.Id);
                if (os.Any(o => o.Tag != 0)) throw new Err("订单已支付");
                // The points and share discount chosen on the page apply as they do at Add.
                int rate = Math.Min(Math.Max(b.ShareRate, 0), q.Me.ShareRate), scoreLeft = b.Score;
                double Sub(EcDto o) => o.Details.Sum(l => l.Price * l.Qty);
                double all = os.Sum(Sub);
                var terms = os.Select(o =>
                {
                    double sub = Sub(o);
                    int score = o == os.Last() ? scoreLeft : (int)Math.Round(b.Score * sub / all);
                    scoreLeft -= score;
                    return (o, score, price: EcPrice(s, sub, o.Price0, score, rate));
                }).ToList();
                PayFromBalance(q.Me, terms.Sum(t => t.price), b.Score, PointTypes.EcOrder, "订单支付 " + string.Join(",", os.Select(o => o.PId)));
                terms.ForEach(t => { t.o.Score = t.score; t.o.ShareRate = rate; t.o.Price = t.price; t.o.Tag = 1; });
                return T;
            });
            Func<Q, object> rego = q =>
            {
                var os = MyEcOrders(q, q["Id"]);
                if (os.Any(o => o.Tag != 0)) throw new Err("订单已支付");
                AwaitPay(s, () => os.ForEach(o => EcPaid(o, q.Me)), q["OId"], q["MId"]);
                return T;
            };
            R(app, s, O + "ReGoWeiXinPay", rego);
            R(app, s, O + "ReGoAliPay", rego);
            R(app, s, O + "PayQuery", PayQuery);
            R(app, s, O + "AliPayQuery", PayQuery);
            // WeChat Pay's merchant API (billing): a unified order gets a prepay id; a trade is paid only
            // when marked paid (by its trade number or prepay id).
            string Wx(Q q, string n) => System.Text.RegularExpressions.Regex.Match(q.Body, $"<{n}>(.*?)</{n}>").Groups[1].Value;
            R(app, s, "/pay/unifiedorder", q => $"<xml><return_code>SUCCESS</return_code><result_code>SUCCESS</result_code><prepay_id>wx{Wx(q, "out_trade_no")}</prepay_id></xml>");
            R(app, s, "/pay/orderquery", q =>
            {
                var no = Wx(q, "out_trade_no");
                return $"<xml><return_code>SUCCESS</return_code><trade_state>{(s.Paid.Contains(no) || s.Paid.Contains("wx" + no) ? "SUCCESS" : "NOTPAY")}</trade_state></xml>";
            });
            R(app, s, O + "GetList", q =>
            {
                var u = q.Me;
                string role = q["role"] ?? "buy", key = q["keyStr"], grp = q["groupId"];
                int st1 = q.Int("step1", int.MinValue), st2 = q.Int("step2", int.MaxValue);
                return q.PageOf(Enumerable.Reverse(s.EcOrders).Where(o => (role == "sale" ? u.ShopCode != null && o.Title == u.ShopCode : s.EcBuyer[o.Id] == u)
                    && o.Tag >= st1 && o.Tag <= st2 && (grp == null || o.Title == grp)
                    && (key == null || o.PId.Contains(key) || (o.Name ?? "").Contains(key) || o.Details.Any(l => l.Name.Contains(key)))));
            });
            R(app, s, O + "AddExpress", q =>
            {
                var u = q.Me;
                var e = q.Obj<Ec_Express>();
                var o = EcOrder(q, e.OrderCode);
                if (u.ShopCode != null && u.ShopCode == o.Title)
                {
                    if (o.Tag < 1 || o.Tag > 3) throw new Err("订单未支付或已完成，不能发货");
                    if (string.IsNullOrEmpty(e.LogisticCode)) throw new Err("请填写运单号");
                    if (!s.Traces.ContainsKey(e.LogisticCode)) s.AddTrace(e.LogisticCode, (e.ShipperName ?? e.ShipperCode) + " 已收取快件");
                    e.Traces = s.Traces[e.LogisticCode];
                    e.Success = true;
                    e.State = "2";
                    o.Sub = e.LogisticCode;
                    o.Tag = 3;
                }
                else if (s.EcBuyer[o.Id] != u) throw new Err(403, "无权操作此订单");
                o.Expresses = (o.Expresses ?? new List<Ec_Express>()).Append(e).ToList();
                return T;
            });
            R(app, s, O + "MyOk", q =>
            {
                var o = MyEcOrder(q, q.Obj<BaseDto>().Id);
                if (o.Tag == 0) throw new Err("订单未支付");
                if (o.Tag >= 5) throw new Err("订单已完成");
                o.Tag = 6;
                var seller = s.Users.FirstOrDefault(x => x.ShopCode == o.Title);
                if (seller != null) { seller.Balance += o.Price; Store.AddRow(seller.Moneys, PointTypes.EcOrder, o.Price, "订单收入 " + o.PId); }
                return T;
            });
            R(app, s, O + "RateCmt", q =>
            {
                var d = q.Obj<BaseDto>();
                var o = MyEcOrder(q, d.Id);
                if (o.Tag < 4 || o.Tag == 32) throw new Err("确认收货后才能评价");
                if (o.CmtN > 0) throw new Err("该订单已评价");
                if (d.Qty < 1 || d.Qty > 5) throw new Err("请选择1到5星");
                o.CmtN = d.Qty;
                foreach (var l in o.Details)
                {
                    s.Comments.Add(new EcDto { Id = s.NextId("C"), PId = l.Id, Score = d.Qty, Name = d.Qty >= 4 ? "好评" : d.Qty == 3 ? "中评" : "差评", Desc = d.Desc, Upt = DateTime.Now, SalerName = q.Me.Name });
                    var g = s.Goods.FirstOrDefault(x => x.Id == l.Id);
                    if (g != null) { g.CmtN++; g.Rate = (float)s.Comments.Where(c => c.PId == g.Id).Average(c => c.Score); }
                }
                return T;
            });
            R(app, s, O + "GetCmts", q =>
            {
                var all = Enumerable.Reverse(s.Comments).Where(c => c.PId == q["pId"]).ToList();
                int lv = q.Int("level");
                var page = q.PageOf(all.Where(c => lv == 1 ? c.Score >= 4 : lv == 2 ? c.Score == 3 : lv == 3 ? c.Score <= 2 : true));
                if (lv == 0 && q.Page == 0 && page.Count > 0)
                {
                    page[0] = Clone(page[0]);
                    page[0].Id = string.Join(",", new[] { all.Count }.Concat(Enumerable.Range(1, 5).Select(k => all.Count(c => c.Score == k))));
                }
                return page;
            });
        }
    }
}
