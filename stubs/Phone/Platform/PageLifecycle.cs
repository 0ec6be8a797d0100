// Stands in for the platform renderers' page events: Appearing/Disappearing as pages come and go.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace BralaVik.Phone.Platform
{
    /// <summary>
    /// Keeps the chain of pages on screen (the top modal, or MainPage, down through navigation,
    /// tabbed and flyout pages to the page in front) and raises Disappearing on the pages that
    /// leave it and Appearing on the pages that enter it. Pages get IsPlatformEnabled, so their
    /// alerts reach the dialogs.
    /// </summary>
    public class PageLifecycle
    {
        /// <summary>
        /// Xamarin.Forms sets IsPlatformEnabled itself when a platform renderer takes a page; this
        /// stub finds the non-public property by reflection and sets it on every page it reaches,
        /// and does nothing when the property is not found.
        /// </summary>
        private static readonly PropertyInfo IsPlatformEnabledProperty =
            typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

        private readonly ConditionalWeakTable<Page, object> _hooked = new ConditionalWeakTable<Page, object>();
        private List<Page> _shown = new List<Page>();
        private Application _app;
        private bool _updating;
        private bool _dirty;

        /// <summary>
        /// The page in front of the user (the end of the chain), or null.
        /// </summary>
        public Page FrontPage => _shown.LastOrDefault();

        public IReadOnlyList<Page> Shown => _shown;

        public void Reset()
        {
            _shown = new List<Page>();
            _app = null;
        }

        /// <summary>
        /// Unlike a platform head, which raises Appearing and Disappearing as native views come and
        /// go, this stub raises them only when Update runs: on a MainPage change, a modal push or
        /// pop, a navigation push, pop or pop to root, and a CurrentPage, Detail or IsPresented
        /// change on a hooked page.
        /// </summary>
        public void Update()
        {
            if (_updating)
            {
                _dirty = true;
                return;
            }
            _updating = true;
            try
            {
                var rounds = 0;
                do
                {
                    _dirty = false;
                    UpdateOnce();
                }
                while (_dirty && ++rounds < 20);
            }
            finally
            {
                _updating = false;
            }
        }

        private void UpdateOnce()
        {
            var app = Application.Current;
            if (app != _app)
            {
                if (_app != null)
                {
                    _app.PropertyChanged -= OnAppPropertyChanged;
                    _app.ModalPushed -= OnModal;
                    _app.ModalPopped -= OnModal;
                }
                _app = app;
                if (app != null)
                {
                    app.PropertyChanged += OnAppPropertyChanged;
                    app.ModalPushed += OnModal;
                    app.ModalPopped += OnModal;
                }
            }

            var chain = Chain(app);
            foreach (var page in AllPages(app))
            {
                EnablePlatform(page);
                Hook(page);
            }

            var old = _shown;
            if (old.SequenceEqual(chain))
            {
                return;
            }
            _shown = chain;

            foreach (var page in Enumerable.Reverse(old))
            {
                if (!chain.Contains(page))
                {
                    page.SendDisappearing();
                }
            }
            foreach (var page in chain)
            {
                if (!old.Contains(page))
                {
                    page.SendAppearing();
                }
            }
        }

        private void OnAppPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                Update();
            }
        }

        private void OnModal(object sender, EventArgs e) => Update();

        private void Hook(Page page)
        {
            if (_hooked.TryGetValue(page, out _))
            {
                return;
            }
            _hooked.Add(page, null);
            if (page is NavigationPage navigationPage)
            {
                navigationPage.Pushed += (s, e) => Update();
                navigationPage.Popped += (s, e) => Update();
                navigationPage.PoppedToRoot += (s, e) => Update();
            }
            if (page is NavigationPage || page is FlyoutPage || page is MultiPage<Page>)
            {
                page.PropertyChanged += (s, e) =>
                {
                    if (e.PropertyName == "CurrentPage" || e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.IsPresented))
                    {
                        Update();
                    }
                };
            }
        }

        public static void EnablePlatform(VisualElement element)
        {
            if (IsPlatformEnabledProperty != null && !(bool)IsPlatformEnabledProperty.GetValue(element))
            {
                IsPlatformEnabledProperty.SetValue(element, true);
            }
        }

        /// <summary>
        /// The pages on screen, from the top modal (or MainPage) to the page in front.
        /// </summary>
        public static List<Page> Chain(Application app)
        {
            var chain = new List<Page>();
            var main = app?.MainPage;
            if (main == null)
            {
                return chain;
            }
            var top = main;
            var modals = main.Navigation?.ModalStack;
            if (modals != null && modals.Count > 0)
            {
                top = modals[modals.Count - 1];
            }
            Descend(top, chain);
            return chain;
        }

        private static void Descend(Page page, List<Page> chain)
        {
            if (page == null || chain.Contains(page))
            {
                return;
            }
            chain.Add(page);
            switch (page)
            {
                case NavigationPage navigationPage:
                    Descend(navigationPage.CurrentPage, chain);
                    break;
                case FlyoutPage flyoutPage:
                    Descend(flyoutPage.IsPresented ? flyoutPage.Flyout : flyoutPage.Detail, chain);
                    break;
                case MultiPage<Page> multiPage:
                    Descend(multiPage.CurrentPage ?? multiPage.Children.FirstOrDefault(), chain);
                    break;
            }
        }

        /// <summary>
        /// Every page the app holds: MainPage, the modal stack and the navigation stacks in them.
        /// </summary>
        public static IEnumerable<Page> AllPages(Application app)
        {
            var main = app?.MainPage;
            if (main == null)
            {
                yield break;
            }
            var roots = new List<Page> { main };
            if (main.Navigation?.ModalStack != null)
            {
                roots.AddRange(main.Navigation.ModalStack);
            }
            var seen = new HashSet<Page>();
            var todo = new Stack<Page>(roots);
            while (todo.Count > 0)
            {
                var page = todo.Pop();
                if (page == null || !seen.Add(page))
                {
                    continue;
                }
                yield return page;
                switch (page)
                {
                    case NavigationPage navigationPage:
                        foreach (var p in navigationPage.Navigation.NavigationStack)
                        {
                            todo.Push(p);
                        }
                        break;
                    case FlyoutPage flyoutPage:
                        todo.Push(flyoutPage.Flyout);
                        todo.Push(flyoutPage.Detail);
                        break;
                    case MultiPage<Page> multiPage:
                        foreach (var p in multiPage.Children)
                        {
                            todo.Push(p);
                        }
                        break;
                }
            }
        }
    }
}
