// Stand-in for the phone's screen: what a page shows, as text, and the user's taps on it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace TorbeRo.Host
{
    public static class Screen
    {
        public static Page Top(Application app) => app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        /// <summary>
        /// The page and the pages it shows (a navigation stack's top, a menu and its detail, the
        /// current tab), outer ones first.
        /// </summary>
        public static IEnumerable<Page> Pages(Page page)
        {
            yield return page;
            foreach (var child in Inner(page))
                foreach (var p in Pages(child))
                    yield return p;
        }

        static IEnumerable<Page> Inner(Page page)
        {
            IEnumerable<Page> inner =
                page is NavigationPage nav ? new[] { nav.CurrentPage } :
                page is FlyoutPage flyout ? new[] { flyout.Flyout, flyout.Detail } :
                page is TabbedPage tabs ? new[] { tabs.CurrentPage } :
                Enumerable.Empty<Page>();
            return inner.Where(p => p != null);
        }

        /// <summary>
        /// Every visible element of what the page shows, a list's rows as their cells.
        /// </summary>
        public static IEnumerable<Element> Elements(Element root)
        {
            if (root is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return root;
            IEnumerable<Element> children =
                root is Page page && !(root is ContentPage) ? Inner(page) :
                root is ListView list ? list.TemplatedItems.Cast<Element>() :
                ((IElementController)root).LogicalChildren;
            foreach (var child in children.ToList())
                foreach (var e in Elements(child))
                    yield return e;
        }

        public static T Find<T>(Element root, Func<T, bool> match) where T : Element =>
            Elements(root).OfType<T>().FirstOrDefault(match);

        public static Label Label(Element root, string text) => Find<Label>(root, l => l.Text == text);

        /// <summary>
        /// The texts the user sees: titles, labels, [buttons], entries, search boxes and one
        /// line per list row.
        /// </summary>
        public static IEnumerable<string> Texts(Element root)
        {
            foreach (var e in Elements(root))
            {
                switch (e)
                {
                    case Page p when !string.IsNullOrEmpty(p.Title): yield return "== " + p.Title + " =="; break;
                    case Cell cell: yield return "- " + string.Join(" | ", Elements(cell).OfType<Label>().Select(l => l.Text).Where(t => !string.IsNullOrWhiteSpace(t))); break;
                    case Label l when !string.IsNullOrWhiteSpace(l.Text) && !InCell(l): yield return l.Text.Trim(); break;
                    case Button b: yield return "[" + b.Text + "]"; break;
                    case SearchBar s: yield return "(search: " + s.Placeholder + ") " + s.Text; break;
                    case Entry entry: yield return entry.Placeholder + ": " + entry.Text; break;
                }
            }
        }

        static bool InCell(Element e)
        {
            for (var p = e.Parent; p != null; p = p.Parent)
                if (p is Cell)
                    return true;
            return false;
        }

        /// <summary>
        /// A tap on a view: its tap gestures run, with the view as sender.
        /// </summary>
        public static void Tap(Xamarin.Forms.View view)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                tap.SendTapped(view);
        }
    }
}
