// Stands in for the app's server: its in-memory data (users, catalogue, orders, payments) and the seed.

namespace TalroVia.Server
{
    public class User
    {
        public int Id;
        public string Phone, Pwd, Name, ShopCode;
        public double Balance, Bonus;
        public int Points, ShareRate;
        public bool IsPoster;
        public List<EcDto> Cart = new();
        public List<BaseDto> Addresses = new();
        public List<Point> Moneys = new(), PointRows = new(), BonusRows = new();
        public BaseDto LastCard;
        public LbsPostion LastLoc;
    }

    /// <summary>A courier order with what the server keeps beside it.</summary>
    public class SendRec
    {
        public Order Order;
        public User Sender, Courier;
        public string PickCode, FinishCode;
    }

    public class Store
    {
        public string BaseUrl;
        public int VersionCode = 2, CartMax = 20;
        public double ScoreRate = 0.01;
        public string ApkPackage = "com.galvador.bt", ApkCert = "CN=TalroVia release";   // the new version's package and its signer
        public List<User> Users = new();
        public Dictionary<string, User> Tokens = new();
        public Dictionary<string, User> Binds = new();   // "type:openid"
        public List<EcDto> Shops = new(), Goods = new(), Catalogs = new(), ServicePoints = new();
        public List<EcDto> Comments = new();                          // PId = sku id, Score = stars
        public List<BaseDto> Ads = new();
        public List<FarmLand> Farms = new(), Rooms = new(), LandOrders = new();
        public List<EcDto> EcOrders = new();
        public Dictionary<string, User> EcBuyer = new();
        public List<SendRec> Sends = new();
        public Dictionary<string, List<Trace>> Traces = new();  // by logistic code, newest first
        public Dictionary<string, string> Captchas = new(), SmsCodes = new();
        public List<string> Sms = new();                               // "phone: text"
        public HashSet<string> Subscriptions = new();
        public HashSet<string> Paid = new();
        public Dictionary<string, Action> Pending = new();  // payment id -> settle
        int seq = 100;
        readonly Random rnd = new();

        public string NextId(string prefix) => prefix + (++seq);
        public string Digits(int n) => string.Concat(Enumerable.Range(0, n).Select(_ => rnd.Next(10)));

        public string NewToken(User u)
        {
            var t = (u == null ? "G" : "U") + Guid.NewGuid().ToString("N");
            Tokens[t] = u;
            return t;
        }

        /// <summary>Billing result from Alipay/WeChat: only a test's own call (or the AliPayOK notify) marks a payment paid.</summary>
        public void MarkPaid(string payId)
        {
            lock (this)
            {
                if (string.IsNullOrEmpty(payId) || !Paid.Add(payId)) return;
                if (Pending.Remove(payId, out var settle)) settle();
            }
        }

        public void AddTrace(string logisticCode, string station)
        {
            lock (this)
            {
                if (!Traces.TryGetValue(logisticCode, out var l)) Traces[logisticCode] = l = new();
                l.Insert(0, new Trace { AcceptTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), AcceptStation = station });
            }
        }

        /// <summary>The SMS gateway: the message is kept and shown in the server's log.</summary>
        public void SendSms(string phone, string text)
        {
            Sms.Add(phone + ": " + text);
            Console.WriteLine("SMS " + phone + ": " + text);
        }

        public static void AddRow(List<Point> rows, PointTypes t, double v, string desc) =>
            rows.Insert(0, new Point { ID = Guid.NewGuid().ToString("N"), PointType = t, Value = v, Time = DateTime.Now, Desc = desc });

        public User NewUser(string phone, string pwd, string name)
        {
            var u = new User { Id = 10001 + Users.Count, Phone = phone, Pwd = pwd, Name = name };
            Users.Add(u);
            return u;
        }

        string Img(string n) => $"{BaseUrl}/upload/Img/{n}.png";
        static LbsPostion Loc(double lng, double lat, string addr, string city = "常德市", string district = "汉寿县", string prov = "湖南省") =>
            new LbsPostion(lng, lat) { Addr = addr, Province = prov, City = city, District = district };

        /// <summary>
        /// Seeded accounts: 13800000000 / 123456 (buyer, balance 500, 1000 points, bonus 12.5, one default address)
        /// and 13900000000 / 123456 (owner of shop S01 汉寿生态农场). 生活超市 (shop S02) lists only within 50 km of x,y: it sits
        /// by the location stand-in's fix (lng 120.155, lat 30.274).
        /// </summary>
        public void Seed(string baseUrl)
        {
            BaseUrl = baseUrl;
            var u1 = NewUser("13800000000", "123456", "测试用户");
            u1.Balance = 500; u1.Points = 1000; u1.Bonus = 12.5; u1.IsPoster = true;
            AddRow(u1.Moneys, PointTypes.CongZi, 500, "账户充值");
            AddRow(u1.PointRows, PointTypes.Regist, 1000, "注册送积分");
            AddRow(u1.BonusRows, PointTypes.Referral, 12.5, "推荐提成");
            u1.Addresses.Add(new BaseDto { Id = "A1", Name = "张三", Code = "13800000000", Qty = 1, Loc = Loc(111.97, 28.90, "湖南省常德市汉寿县龙阳镇1号") });
            var u2 = NewUser("13900000000", "123456", "农场主");
            u2.Balance = 100; u2.ShopCode = "S01";
            NewUser("13700000000", "123456", "张师傅").IsPoster = true;   // courier: sees paid parcels nobody has picked up

            EcDto Shop(string code, string name, string pid, double fee, double free, LbsPostion loc) => new EcDto
            {
                Id = code, Code = code, Name = name, Title = name, PId = pid, IsShop = true, Tag = 1, Price0 = fee, FreePost = free, Loc = loc,
                Addr = loc.Addr, Tel = "0736-1234567", SalerName = name + "店主", Items = new Dictionary<string, string> { ["logo"] = Img(code) }
            };
            Shops.Add(Shop("S01", "汉寿生态农场", "生态农品", 8, 99, Loc(111.97, 28.90, "汉寿县太子庙镇")));
            Shops.Add(Shop("S02", "城南生活超市", "生活超市", 0, 0, Loc(120.16, 30.28, "杭州市西湖区文三路8号", "杭州市", "西湖区", "浙江省")));
            Shops.Add(Shop("S03", "他乡特产馆", "他乡特色", 10, -1, Loc(112.98, 28.19, "长沙市五一路", "长沙市", "芙蓉区")));

            void G(string id, string name, string shop, string pid, double price, int n, int qty, string type = null, string sub = null, double promo = 0, bool chk = false, bool poor = false, int tag = 1)
            {
                var s = Shops.First(o => o.Code == shop);
                Goods.Add(new EcDto
                {
                    Id = id, Name = name, Code = shop, Title = s.Title, PId = pid, Type = type, Sub = sub, Price = price, PromotionalPrice = promo, N = n, Qty = qty,
                    Checked = chk, IsGroupSales = chk && pid == "团购专区", GroupStopDate = DateTime.Today.AddDays(7), IsPoor = poor, IsFarmProduct = pid == "生态农品",
                    Tag = tag, Price0 = s.Price0, FreePost = s.FreePost, Desc = name + "，产地直供", Addr = s.Addr, Loc = s.Loc, SalerName = s.SalerName, Tel = s.Tel, CsTel = s.Tel,
                    Upt = DateTime.Today, Items = new Dictionary<string, string> { ["main"] = Img(id) }, DetailImgs = new Dictionary<string, string> { ["d1"] = Img(id + "d") }
                });
            }
            G("G01", "有机大米5kg", "S01", "生态农品", 59.9, 120, 100, "C11", "C111");
            G("G02", "新鲜菜心", "S01", "生态农品", 12.5, 80, 50, "C12", "C121");
            G("G03", "野生蜂蜜", "S01", "生态农品", 88, 45, 0, "C11", "C112", promo: 68);
            G("G04", "团购土鸡", "S01", "团购专区", 98, 30, 20, chk: true);
            G("G05", "扶贫腊肉", "S03", "他乡特色", 75, 60, 40, "C31", "C311", chk: true, poor: true);
            G("G06", "抽纸10包", "S02", "生活超市", 19.9, 200, 300, "C21", "C211");
            G("G07", "鲜牛奶1L", "S02", "拜托啦冰箱", 6.5, 150, 80);
            G("G08", "农家腊鱼", "S03", "农家土产", 45, 20, 30);
            G("G09", "湘莲500g", "S03", "他乡特色", 39, 70, 60, "C31", "C312");
            G("G10", "秒杀土鸡蛋", "S01", "限时秒杀", 15, 300, 100, promo: 9.9);
            G("G11", "特价茶油", "S01", "特价商品", 120, 15, 10, promo: 99);
            G("G12", "品牌米粉", "S02", "品牌仓", 25, 40, 60);
            G("G13", "预售柑橘", "S01", "团购预售", 50, 5, 200, chk: true);
            G("G14", "待审核茶叶", "S01", "生态农品", 66, 0, 10, "C11", "C111", tag: 0);
            // More greens, so the store home's 生态农品 list (10 goods a page) runs over one page.
            var greens = new[] { "油菜苔", "空心菜", "菠菜", "茼蒿", "油麦菜", "苋菜", "芥菜", "红菜苔", "小白菜", "生菜" };
            for (int i = 0; i < greens.Length; i++) G("G" + (15 + i), greens[i], "S01", "生态农品", 5 + i * 0.5, 40 - i * 4, 50, "C12", "C121");
            // Comments on 新鲜菜心: two 5-star, one 4, one 3 and one 1 (as RateCmt stores them).
            foreach (var (stars, text) in new[] { (5, "很新鲜"), (4, "还不错"), (3, "一般"), (1, "送到时已经蔫了"), (5, "会再买") })
                Comments.Add(new EcDto { Id = NextId("C"), PId = "G02", Score = stars, Name = stars >= 4 ? "好评" : stars == 3 ? "中评" : "差评", Desc = text, Upt = DateTime.Today, SalerName = u1.Name });

            foreach (var ch in new[] { "生态农品", "团购专区", "爱心扶贫", "生活超市", "拜托啦冰箱", "农家土产", "团购预售", "限时秒杀", "特价商品", "品牌仓", "他乡特色" })
                Catalogs.Add(new EcDto { Id = ch, Name = ch, PId = "" });
            void C(string id, string name, string pid, string sub) => Catalogs.Add(new EcDto { Id = id, Name = name, PId = pid, Sub = sub });
            C("C11", "粮油", "生态农品", "大类"); C("C111", "大米", "C11", "小类"); C("C112", "蜂产品", "C11", "小类");
            C("C12", "蔬菜", "生态农品", "大类"); C("C121", "叶菜", "C12", "小类");
            C("C21", "日用", "生活超市", "大类"); C("C211", "纸品", "C21", "小类");
            C("C31", "特产", "他乡特色", "大类"); C("C311", "腊味", "C31", "小类"); C("C312", "干货", "C31", "小类");

            for (int i = 1; i <= 3; i++) Ads.Add(new BaseDto { Id = "G0" + i, Code = "1", Name = "广告" + i, Desc = $"{BaseUrl}/upload/Img/Ec_Ad_{i}.jpg" });

            // Price = fee per parcel, Price0 = door pickup fee, PostPrice = fee per extra kg.
            EcDto Sp(string title, string tel, LbsPostion loc, double fee, double door, double perKg, params string[] shippers) => new EcDto
            {
                Id = NextId("P"), Title = title, Name = title, Code = tel, Qty = 3, Loc = loc, Price = fee, Price0 = door, PostPrice = perKg,
                Expresses = shippers.Select(s => new Ec_Express { ShipperCode = s, ShipperName = s }).ToList()
            };
            ServicePoints.Add(Sp("汉寿城关服务点", "0736-2800001", Loc(111.970, 28.905, "汉寿县城关镇建设路2号"), 10, 3, 2, "SF", "ZTO"));
            ServicePoints.Add(Sp("汉寿东站服务点", "0736-2800002", Loc(111.995, 28.912, "汉寿县东站路6号"), 8, 5, 2, "YTO", "ZTO"));
            ServicePoints.Add(Sp("长沙五一服务点", "0731-8800003", Loc(112.98, 28.19, "长沙市五一路100号", "长沙市", "芙蓉区"), 12, 4, 3, "SF"));

            FarmLand Farm(string name, LbsPostion loc, string tel) => new FarmLand
            {
                Id = NextId("F"), Name = name, Title = name, Loc = loc, CsTel = tel, FarmerName = name + "农户", FarmerTel = tel, VegePrice = 6, FishPrice = 20, FruitPrice = 8,
                Items = new Dictionary<string, string> { ["a"] = Img("farm" + Farms.Count), ["b"] = Img("farm" + Farms.Count + "b") }, Tag = 1, UpT = DateTime.Today
            };
            Farms.Add(Farm("太子庙农庄", Loc(111.95, 28.93, "汉寿县太子庙镇农庄路"), "0736-2900001"));
            Farms.Add(Farm("南湖渔村", Loc(112.02, 28.88, "汉寿县南湖村", district: "汉寿县"), "0736-2900002"));
            void Room(string id, string farm, string title, int manage, double rental, double area, int rooms, int halls, int roomers, params string[] lands)
            {
                var f = Farms.First(o => o.Name == farm);
                Rooms.Add(new FarmLand
                {
                    Id = id, Name = farm, Title = title, ManageType = manage, Rental = rental, Price = rental, Area = area, RoomCount = rooms, HallCount = halls, BedCount = rooms,
                    RoomerCount = roomers, CsTel = f.CsTel, FarmerName = f.FarmerName, FarmerTel = f.FarmerTel, Loc = f.Loc, Tag = 1, UpT = DateTime.Today,
                    Lands = lands.Select(l => new LbsPostion(double.Parse(l.Substring(2)), 0) { City = l.Substring(0, 1) }).ToList(),
                    Items = new Dictionary<string, string> { ["r"] = Img(id), ["l"] = Img(id + "_land") }
                });
            }
            Room("L01", "太子庙农庄", "山景房", 0, 188, 40, 1, 1, 2, "1:30");
            Room("L02", "太子庙农庄", "整租小院", 1, 2800, 120, 3, 1, 6, "1:200", "3:100");
            Room("L03", "南湖渔村", "湖景房", 0, 228, 45, 1, 1, 3, "2:50");
            Room("L04", "南湖渔村", "鱼塘小屋", 1, 1800, 60, 2, 1, 4, "2:300", "1:50");

            var st = new[] { "顺丰速运 已收取快件", "快件到达【常德汉寿营业点】", "已签收，签收人：本人" };
            Traces["SF1234567890"] = st.Select((x, i) => new Trace { AcceptTime = DateTime.Today.AddHours(i * 20 - 40).ToString("yyyy-MM-dd HH:mm:ss"), AcceptStation = x }).Reverse().ToList();
        }
    }
}
