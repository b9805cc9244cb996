/*
 * Backs the About screen with a list of collapsible sections: app version, contact links and, in
 * tech mode, the versions of a fixed set of assemblies. Settings are resolved in the constructor,
 * and metadata and device capabilities are resolved in Start before the sections are built.
 * Section contents are lazy sequences that are evaluated when the view enumerates them. Toggling
 * tech mode writes to settings and raises change notifications, so the view reads the section list
 * again.
 */
using System;
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO.Compression;
using System.Collections;

using DORRAVEL.IHearYou.Backup;
using DORRAVEL.IHearYou.Core.Helpers;

using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

using D = System.Diagnostics.Debug;
using DORRAVEL.IHearYou.Helpers;

using DORRAVEL.IHearYou4.Core.Analytics;

namespace DORRAVEL.IHearYou.Core.ViewModel
{
    public class AboutViewModel : DorravelViewModel
    {
        /// <summary>
        /// Assigned in Start; AppVersion and OSDescription read it.
        /// </summary>
        private ApplicationMetadata metadata;
        private IDeviceCapabilities deviceCapability;

        /// <summary>
        /// Backs BackupEnabled and IsTechMode, so changes go straight to the shared settings.
        /// </summary>
        private readonly IIHearYouSettings settings;


        public override AnalyticScreenNames ScreenName => AnalyticScreenNames.AboutScreen;
        /// <summary>
        /// One section of the About list. ChildData holds the rows shown under the title.
        /// </summary>
        public struct AboutViewModelHeaderData
        {
            public string Title { get; }
            public bool IsCollapsable { get; }
            public bool IsCollapsed { get; set; }
            public IEnumerable<AboutListChildData> ChildData { get; }
            public AboutViewModelHeaderData(string title, bool isCollapsable, IEnumerable<AboutListChildData> childData, bool IsCollapsed = false)
            {
                Title = title;
                IsCollapsable = isCollapsable;
                this.IsCollapsed = IsCollapsed;
                ChildData = childData;
            }
        }
        /// <summary>
        /// One row. UrlStringToOpen and ChildType tell the view which kind of link to open when
        /// IsClickable is true.
        /// </summary>
        public struct AboutListChildData
        {
            public string Title { get; }
            public string SubTitle { get; }
            public bool IsClickable { get; }
            public string UrlStringToOpen { get; }
            public AboutChildType ChildType { get; }

            public AboutListChildData(string title, string subtitle, bool isClickable, string urlStringToOpen, AboutChildType childType)
            {
                Title = title;
                SubTitle = subtitle;
                IsClickable = isClickable;
                UrlStringToOpen = urlStringToOpen;
                ChildType = childType;
            }
        }
        public enum AboutChildType
        {
            PhoneUrl,
            WebsiteUrl,
            EmailUrl,
            Others
        }

        private AboutViewModelHeaderData aboutappSection;
        private AboutViewModelHeaderData aboutUsSection;
        private AboutViewModelHeaderData aboutAssembliesSection;

        /// <summary>
        /// Assemblies listed in the tech-mode section, in display order, each loaded by name.
        /// </summary>
        readonly IEnumerable<string> assemblyNames = new string[] {
            "DORRAVEL.IHearYou4.Core",
            "DORRAVEL.Models",
            "DORRAVEL.Comms",
            "DORRAVEL.Comms.Managed",
            "DORRAVEL.InfoPredict.Core",
            "DORRAVEL.InfoPredict.IO",
            "DORRAVEL.InfoPredict.Platform",
            "TorreVik.Eulear.EulearApi"
        };

        /// <summary>
        /// Throws at construction if no IIHearYouSettings is registered, so the properties below
        /// can use settings without null checks.
        /// </summary>
        public AboutViewModel(IStringResources stringResources) : base(stringResources)
        {
            if (!Mvx.TryResolve(out settings))
            {
                throw new NullReferenceException("Settings Are Not Loaded");
            }
        }
        public Version AppVersion => metadata.ApplicationVersion;
        #region Public Methods
        public override void Start()
        {
            RaiseAllPropertiesChanged();
            metadata = Mvx.Resolve<ApplicationMetadata>();
            deviceCapability = Mvx.Resolve<IDeviceCapabilities>();
            // The child sequences are iterators, so AppVersion and deviceCapability are read when
            // the view enumerates them, not here.
            aboutappSection = new AboutViewModelHeaderData("About IHearYou", false, AboutAppContent());
            aboutUsSection = new AboutViewModelHeaderData("Contact Us", false, ContactUsContent());
            aboutAssembliesSection = new AboutViewModelHeaderData("Assemblies", true, AboutAssemblyContent(), IsCollapsed: true);
        }

        /// <summary>
        /// Raises the properties whose values depend on tech mode.
        /// </summary>
        public void CallAllPropertiesChanged()
        {
            RaisePropertyChanged(nameof(AboutDataListContent));
            RaisePropertyChanged(nameof(AppVersion));
            RaisePropertyChanged(nameof(IsTechMode));
        }
        #endregion
        #region Public Properties + Comands

        [ChainProperty(nameof(ToggleBackupEnabled))]
        public bool BackupEnabled
        {
            get
            {
                // An unset backup preference counts as enabled.
                return settings.IsOnlineBackupEnabled ?? true;
            }
            set
            {
                settings.IsOnlineBackupEnabled = value;
                RaisePropertyChanged(nameof(BackupEnabled));
            }
        }
        /// <summary>
        /// A new command is built on each read; it flips the setting through the property setter,
        /// which raises the change.
        /// </summary>
        public ICommand ToggleBackupEnabled => new MvxCommand(() => BackupEnabled = !BackupEnabled);

        public string OSDescription => metadata.OSDescription;

        /// <summary>
        /// Tech mode changes the section list, so the list is re-announced after the flip.
        /// </summary>
        public ICommand ToggleTechMode => new MvxCommand(() =>
        {
            IsTechMode = !IsTechMode;
            CallAllPropertiesChanged();
        });

        public bool IsTechMode
        {
            get
            {
                return settings.IsTechMode;
            }
            private set { settings.IsTechMode = value; }
        }
        /// <summary>
        /// Builds a new list on every read: app and contact sections first, then the assemblies
        /// section only in tech mode.
        /// </summary>
        public List<AboutViewModelHeaderData> AboutDataListContent
        {
            get
            {
                var listContent = new List<AboutViewModelHeaderData>() { aboutappSection, aboutUsSection };
                if (IsTechMode)
                    listContent.Add(aboutAssembliesSection);
                else
                    listContent.Remove(aboutAssembliesSection);
                return listContent;
            }
        }
        #endregion
        #region Private Methods

        private IEnumerable<AboutListChildData> AboutAppContent()
        {
            // Version is shown as the subtitle and the row is not clickable.
            yield return new AboutListChildData("Version", AppVersion.ToString(), false, AppVersion.ToString(), AboutChildType.Others);
        }

        private IEnumerable<AboutListChildData> ContactUsContent()
        {
            yield return new AboutListChildData("Visit Us", StringResources.DORRAVELWebsite, true, StringResources.DORRAVELWebsite, AboutChildType.WebsiteUrl);
            yield return new AboutListChildData("Email Us", StringResources.DORRAVELEmailID, true, StringResources.DORRAVELEmailID, AboutChildType.EmailUrl);
            // The call row is clickable only when the device supports telephony.
            yield return new AboutListChildData("Call Us", StringResources.DORRAVELPhoneNumber, deviceCapability.IsTelephonySupported, StringResources.DORRAVELPhoneNumber, AboutChildType.PhoneUrl);
        }

        /// <summary>
        /// Select is lazy, so each enumeration of the section loads the assemblies again.
        /// </summary>
        private IEnumerable<AboutListChildData> AboutAssemblyContent()
            => assemblyNames.Select(TryGetAssemblyVersionString);

        /// <summary>
        /// An assembly that cannot be found shows "NA" as its version. Other load exceptions are
        /// not caught here.
        /// </summary>
        private static AboutListChildData TryGetAssemblyVersionString(string assemblyName)
        {
            string versionString = null;
            try
            {
                versionString = Assembly.Load(new AssemblyName(assemblyName)).GetName().Version.ToString();
            }
            catch (System.IO.FileNotFoundException)
            {
                versionString = "NA";
            }
            return new AboutListChildData(assemblyName, versionString, false, "NA", AboutChildType.Others);
        }
        #endregion
    }
}
