// Stand-in for Caliburn.Micro.Xamarin.Forms (NavigationExtensions): For<T>().WithParam(...).Navigate().
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Caliburn.Micro.Xamarin.Forms
{
    public static class NavigationExtensions
    {
        public static NavigateHelper<TViewModel> For<TViewModel>(this INavigationService navigationService)
        {
            return new NavigateHelper<TViewModel>(navigationService);
        }
    }

    public class NavigateHelper<TViewModel>
    {
        readonly INavigationService navigationService;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public NavigateHelper(INavigationService navigationService)
        {
            this.navigationService = navigationService;
        }

        /// <summary>The value is set on the view model's member of that name before it is shown.</summary>
        public NavigateHelper<TViewModel> WithParam<TValue>(Expression<Func<TViewModel, TValue>> property, TValue value)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            values[((MemberExpression)body).Member.Name] = value;
            return this;
        }

        public Task Navigate(bool animated = true)
        {
            return navigationService.NavigateToViewModelAsync<TViewModel>(values, animated);
        }
    }
}
