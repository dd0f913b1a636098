// Stand-in for Prism's regions and navigation (Prism is not served): the members the client calls.
// Every navigation makes a new view model, found by the view's name + "Model" and resolved through
// the service locator; the region holds that view model as its content, and the shell shows it
// through a DataTemplate holding the view. No WPF type is used here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using Prism.Mvvm;

namespace Prism
{
    /// <summary>
    /// Named values handed to a navigation or a dialog; a missing name reads as null.
    /// </summary>
    public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public object this[string key] => _values.TryGetValue(key, out var value) ? value : null;

        public void Add(string key, object value) => _values.Add(key, value);

        public bool ContainsKey(string key) => _values.ContainsKey(key);

        public T GetValue<T>(string key) => (T)this[key];

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Prism.Regions
{
    public class NavigationParameters : ParametersBase
    {
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters;
        }

        public NavigationParameters Parameters { get; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IConfirmNavigationRequest : INavigationAware
    {
        void ConfirmNavigationRequest(NavigationContext navigationContext, Action<bool> continuationCallback);
    }

    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null);
    }

    /// <summary>
    /// One place on screen; its content is the view model of the view shown there.
    /// </summary>
    public class Region : BindableBase
    {
        private object _content;

        public object Content
        {
            get => _content;
            set => SetProperty(ref _content, value);
        }
    }

    public class RegionCollection
    {
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        public Region this[string regionName]
        {
            get
            {
                if (!_regions.TryGetValue(regionName, out var region))
                {
                    region = new Region();
                    _regions.Add(regionName, region);
                }
                return region;
            }
        }
    }

    public class RegionManager : IRegionManager
    {
        public RegionCollection Regions { get; } = new RegionCollection();

        /// <summary>
        /// Asks the view model on screen to confirm, tells it that it is left, then shows a new view
        /// model for the source; an empty source leaves the region empty.
        /// </summary>
        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters = null)
        {
            var region = Regions[regionName];
            var context = new NavigationContext(navigationParameters ?? new NavigationParameters());

            void Navigate(bool confirmed)
            {
                if (!confirmed)
                {
                    return;
                }
                (region.Content as INavigationAware)?.OnNavigatedFrom(context);
                region.Content = string.IsNullOrEmpty(source) ? null : ServiceLocator.Current.GetInstance(FindViewModelType(source));
                (region.Content as INavigationAware)?.OnNavigatedTo(context);
            }

            if (region.Content is IConfirmNavigationRequest current)
            {
                current.ConfirmNavigationRequest(context, Navigate);
            }
            else
            {
                Navigate(true);
            }
        }

        private static Type FindViewModelType(string viewName) =>
            AppDomain.CurrentDomain.GetAssemblies()
                .Where(assembly => !assembly.IsDynamic)
                .SelectMany(LoadableTypes)
                .First(type => type.Name == viewName + "Model");

        /// <summary>
        /// The types of an assembly that load here; where WPF is missing its views do not.
        /// </summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(type => type != null);
            }
        }
    }
}
