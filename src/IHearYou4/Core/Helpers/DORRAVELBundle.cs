/*
 * Passes a primary navigation kind through MvvmCross bundles and turns a view model request into a
 * request for the host view model of that navigation. GetBundle writes the enum name under a fixed
 * key and NavigationType reads it back. HostRequest builds a fresh bundle naming the requested
 * view model type and sends it to the mapped host.
 */
using System;
using System.Collections.Generic;
using DORRAVEL.IHearYou.Core.Enums;
using MvvmCross.Core.ViewModels;

namespace DORRAVEL.IHearYou4.Core.Helpers
{
    public static class DORRAVELBundle
    {
        private const string NavigationTypeKey = "PrimaryNavigation";
        private const string MvxViewModelTypeKey = "MvxViewModel";

        public static MvxBundle GetBundle(PrimaryNavigation navigation, IMvxBundle parameterBundle = null)
        {
            MvxBundle bundle;
            if (parameterBundle == null)
            {
                bundle = new MvxBundle();
            }
            else
            {
                // Data from the incoming bundle is passed to the new MvxBundle, and the navigation
                // key is then written on top.
                bundle = new MvxBundle(parameterBundle.Data);
            }
            // The value is stored as the enum name so that Enum.TryParse in
            // GetNavigationTypeIfAvailable can read it back. Any navigation value already present
            // is overwritten.
            bundle.Data[NavigationTypeKey] = navigation.ToString();
            return bundle;
        }

        public static PrimaryNavigation NavigationType(this MvxViewModelRequest modelRequest)
        {
            // A null dictionary, a missing key or unparsable text all yield
            // default(PrimaryNavigation), the enum's zero value.
            return GetNavigationTypeIfAvailable(modelRequest.ParameterValues).GetValueOrDefault();
        }

        private static PrimaryNavigation? GetNavigationTypeIfAvailable(IDictionary<string, string> dictionary)
        {
            if (dictionary != null && dictionary.TryGetValue(NavigationTypeKey, out var typeStr))
            {
                if (Enum.TryParse(typeStr, out PrimaryNavigation navigationType))
                {
                    return navigationType;
                }
            }
            return null;
        }

        private static MvxViewModelRequest HostForNavigation(PrimaryNavigation navigation, IMvxBundle level2VMParameter)
        {
            // Indexing throws KeyNotFoundException for a navigation with no host entry; only
            // ConnectionHelp and Sidebar are mapped.
            var viewModelType = NavigationToHostViewModel[navigation];
            var bundle = GetBundle(navigation, level2VMParameter);
            return new MvxViewModelRequest(viewModelType, bundle, null, null);
        }

        public static void AssertRequestIsNotForHost(this MvxViewModelRequest modelRequest)
        {
            if (NavigationToHostViewModel.ContainsValue(modelRequest.ViewModelType))
            {
                throw new InvalidOperationException($"Request for Host should not be initiated from Core: {modelRequest.ViewModelType}");
            }
        }

        public static MvxViewModelRequest HostRequest(this MvxViewModelRequest modelRequest)
        {
            var bundle = new MvxBundle();
            // Only the requested view model's type name travels to the host. The request's other
            // parameter values are read for the navigation kind but not copied.
            bundle.Data[MvxViewModelTypeKey] = modelRequest.ViewModelType.ToString();
            return HostForNavigation(modelRequest.NavigationType(), bundle);
        }

        private static readonly Dictionary<PrimaryNavigation, Type> NavigationToHostViewModel = new Dictionary<PrimaryNavigation, Type>
        {
            [PrimaryNavigation.ConnectionHelp] = typeof(IHearYou.Core.ViewModel.ConnectionHelpHostViewModel),
            [PrimaryNavigation.Sidebar] = typeof(IHearYou.Core.ViewModel.NavigationViewModel),
        };
    }
}
