/*
 * Checks shared helpers without the screens: order lines packed with PbfHelper, ToInt trees,
 * BaseVM commands and navigation through MyFormsApp. The navigation tests build their own
 * SimpleContainer and point IoC at it. They use small view models and empty pages in the nested
 * namespaces, which are paired by Caliburn's ViewModels-to-Views naming.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Caliburn.Micro;
using Caliburn.Micro.Xamarin.Forms;
using Plugin.Toasts;
using TalroVia.Service.Entity;
using TalroVia.Tests.ViewModels;
using TalroVia.Tests.Views;
using Xamarin.Forms;
using XForms.Core;
using Xunit;

namespace TalroVia.Tests
{
    public class SystemPartTests
    {
        [Fact]
        public void OrderLinesComeBackFromTheirPbfBytes()
        {
            var lines = new List<EcDto>
            {
                new EcDto { Id = "g1", Name = "苹果", Qty = 2, Price = 3.5 },
                new EcDto { Id = "g2", Name = "梨", Qty = 1, Price = 4, Price0 = 1 },
            };
            // The lines are stored as PbfHelper bytes under the key equal to the order's Title,
            // and Details decodes them from there.
            var order = new EcDto { Title = "O-1", Data = new Dictionary<string, byte[]> { ["O-1"] = PbfHelper.Serialize(lines) } };

            var details = order.Details.ToList();

            Assert.Equal(new[] { "苹果", "梨" }, details.Select(d => d.Name));
            // 2 × 3.5 gives 7; the second line's Price0 of 1 takes its amount from 1 × 4 to 5.
            Assert.Equal(new[] { 7.0, 5.0 }, details.Select(d => d.Amount));
        }

        [Fact]
        public void TreeHangsChildrenUnderParentsAndLeavesOutAnOrphan()
        {
            var items = new[]
            {
                new IntTreeItem { ID = 1, PID = 0, Name = "水果" },
                new IntTreeItem { ID = 2, PID = 1, Name = "苹果" },
                new IntTreeItem { ID = 3, PID = 9, Name = "无主" },
            };

            // ToInt takes the parent getter, then the id getter. PID 0 matches no item, so 水果 is a
            // root; the item with PID 9 also matches nothing, but it is left out rather than made
            // a root.
            var root = Assert.Single(items.ToInt(t => t.PID, t => t.ID));

            var child = Assert.Single(root.Subs);
            Assert.Equal("苹果", child.Data.Name);
            // Parent is the raw item, not its tree node.
            Assert.Same(items[0], child.Parent);
            Assert.Empty(child.Subs);
        }

        [Fact]
        public void TreeTakesParentAndIdFromTheGivenGetters()
        {
            // Category codes: a code's parent is the code without its last two digits.
            var items = new[] { new IntTreeItem { ID = 1, Name = "水果" }, new IntTreeItem { ID = 101, Name = "苹果" } };

            // 1 / 100 is 0, so item 1 is a root; 101 / 100 is 1, so item 101 hangs under it.
            var root = Assert.Single(items.ToInt(t => t.ID / 100, t => t.ID));

            Assert.Equal("苹果", Assert.Single(root.Subs).Data.Name);
        }

        [Fact]
        public void TreeNodesKeepTheirSelectionWhenReadAgain()
        {
            var items = new[] { new IntTreeItem { ID = 1, Name = "水果" }, new IntTreeItem { ID = 2, PID = 1, Name = "苹果" } };
            var tree = items.ToInt(t => t.PID, t => t.ID);

            // The selection holds across separate Single() calls, so the tree keeps the same node
            // objects rather than rebuilding them on each read.
            tree.Single().IsSelected = true;
            tree.Single().Subs.Single().IsSelected = true;

            Assert.True(tree.Single().IsSelected);
            Assert.True(tree.Single().Subs.Single().IsSelected);
        }

        class BusyVM : BaseVM
        {
            /// <summary>
            /// Exposes BaseVM's protected GetCmd so the test can build a command from a lambda.
            /// </summary>
            public ICommand Cmd(Action<object> execute) => GetCmd(execute);
        }

        [Fact]
        public async Task CommandIsBusyWhileItRunsAndItsErrorBecomesAToast()
        {
            // Forms and a toast service must be in place before the command's error handling shows
            // its toast.
            Forms.Init(null, null);
            // The device's toasts, as MainActivity registers them.
            DependencyService.Register<ToastNotificatorImplementation>();
            var vm = new BusyVM();
            var busyInside = false;

            vm.Cmd(o => { busyInside = vm.IsBusy; throw new InvalidOperationException("库存不足"); }).Execute(null);
            // IsBusy is polled for up to 100 × 50 ms in case the command ends after Execute
            // returns.
            for (var i = 0; i < 100 && vm.IsBusy; i++) await Task.Delay(50);

            Assert.True(busyInside);
            Assert.False(vm.IsBusy);
            // The exception's message is shown after a fixed prefix in the toast.
            Assert.Contains("出错啦,请稍后重试: 库存不足", ToastNotificatorImplementation.Shown);
        }

        static async Task<MyFormsApp> StartNav(SimpleContainer container)
        {
            Forms.Init(null, null);
            // The container registers itself so MyFormsApp can resolve through it.
            // NavDetailViewModel is a singleton, so the test can fetch the very instance that
            // navigation activated.
            container.Instance(container);
            container.PerRequest<NavRootViewModel>();
            container.Singleton<NavDetailViewModel>();
            // IoC's static lookup is pointed at this container, replacing whatever an earlier test
            // set.
            IoC.GetInstance = container.GetInstance;
            var app = new MyFormsApp(container);
            await app.ShowRootView<NavRootView>();
            return app;
        }

        [Fact]
        public async Task NavigationSetsAPrivatePropertyBeforeActivating()
        {
            var container = new SimpleContainer();
            var app = await StartNav(container);
            var nav = (NavigationPage)app.MainPage;
            var root = (NavRootViewModel)nav.CurrentPage.BindingContext;

            // WithParam sets Word through its private setter. OnActivate copies it, so a match
            // proves the value was set before activation.
            await root.OpenDetail("苹果");

            var detail = container.GetInstance<NavDetailViewModel>();
            Assert.Equal("苹果", detail.WordOnActivate);
            Assert.True(detail.IsActive);
            Assert.False(root.IsActive);
            // The page on top is the same page ViewLocator returns for the detail model.
            Assert.Same(nav.CurrentPage, ViewLocator.LocateForModel(detail, null, null));

            await IoC.Get<INavigationService>().GoBackAsync();

            Assert.False(detail.IsActive);
            Assert.True(root.IsActive);
        }

        [Fact]
        public async Task ANewRootViewHasNoOldPagesUnderIt()
        {
            var app = await StartNav(new SimpleContainer());
            await ((NavRootViewModel)((NavigationPage)app.MainPage).CurrentPage.BindingContext).OpenDetail("苹果");

            // A new root replaces the navigation stack, so only the login page is left.
            await app.ShowRootView<NavLoginView>();

            Assert.IsType<NavLoginView>(Assert.Single(app.MainPage.Navigation.NavigationStack));
        }
    }
}

namespace TalroVia.Tests.ViewModels
{
    public class NavRootViewModel : BaseVM
    {
        public NavRootViewModel(INavigationService ns)
        {
            NS = ns;
        }

        /// <summary>
        /// NS comes from BaseVM; the lambda names the property that receives the parameter.
        /// </summary>
        public Task OpenDetail(string word) => NS.For<NavDetailViewModel>().WithParam(p => p.Word, word).Navigate();
    }

    public class NavDetailViewModel : BaseVM
    {
        public string Word { get; private set; }

        /// <summary>
        /// Holds Word as seen inside OnActivate, for the test to compare.
        /// </summary>
        public string WordOnActivate;

        protected override void OnActivate()
        {
            WordOnActivate = Word;
            base.OnActivate();
        }
    }
}

namespace TalroVia.Tests.Views
{
    /// <summary>
    /// Empty pages paired with the view models above by name; NavLoginView has no view model and is
    /// shown by its type.
    /// </summary>
    public class NavRootView : ContentPage { }

    public class NavDetailView : ContentPage { }

    public class NavLoginView : ContentPage { }
}
