// Stands in for AsNum.XFControls (not served): the carousel, built on a ContentView and written
// from this code's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace AsNum.XFControls
{
    /// <summary>
    /// Shows one item's ItemTemplate view at a time; a swipe pages, and with AutoPlay it moves
    /// on every Interval milliseconds and loops while it is on screen.
    /// </summary>
    public class Flip : ItemsContainer
    {
        public static readonly BindableProperty AutoPlayProperty = BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(Flip), false,
            propertyChanged: (b, o, n) => ((Flip)b).StartTimer());

        public static readonly BindableProperty IntervalProperty = BindableProperty.Create(nameof(Interval), typeof(int), typeof(Flip), 3000);

        DataTemplate itemTemplate;
        List<View> views = new List<View>();
        int index;
        bool timerOn;

        public Flip()
        {
            AddSwipe(SwipeDirection.Left, 1);
            AddSwipe(SwipeDirection.Right, -1);
        }

        public bool AutoPlay { get => (bool)GetValue(AutoPlayProperty); set => SetValue(AutoPlayProperty, value); }
        public int Interval { get => (int)GetValue(IntervalProperty); set => SetValue(IntervalProperty, value); }
        public DataTemplate ItemTemplate { get => itemTemplate; set { itemTemplate = value; Rebuild(); } }

        protected override void Rebuild()
        {
            views = Items.Select(item => CreateView(ItemTemplate, item)).Where(v => v != null).ToList();
            Show(0);
            StartTimer();
        }

        void AddSwipe(SwipeDirection direction, int step)
        {
            var swipe = new SwipeGestureRecognizer { Direction = direction };
            swipe.Swiped += (s, e) => Show(index + step);
            GestureRecognizers.Add(swipe);
        }

        void Show(int i)
        {
            if (views.Count == 0)
            {
                Content = null;
                return;
            }
            index = (i % views.Count + views.Count) % views.Count;
            Content = views[index];
        }

        // The timer holds the Flip weakly, so a page that is gone stops it.
        void StartTimer()
        {
            if (timerOn || !AutoPlay || views.Count < 2) return;
            timerOn = true;
            var me = new WeakReference<Flip>(this);
            Device.StartTimer(TimeSpan.FromMilliseconds(Math.Max(100, Interval)), () => me.TryGetTarget(out var flip) && flip.Tick());
        }

        bool Tick()
        {
            if (!AutoPlay || views.Count < 2)
                return timerOn = false;
            if (OnScreen()) Show(index + 1);
            return true;
        }

        bool OnScreen()
        {
            Element e = this;
            while (e.Parent != null) e = e.Parent;
            return e is Application;
        }
    }
}
