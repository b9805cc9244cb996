/*
 * Base for converters that need localized strings.
 */
namespace DORRAVEL.IHearYou.Core.ValueConverters
{
    using DORRAVEL.IHearYou.Core.Helpers;
    using MvvmCross.Platform;
    using MvvmCross.Platform.Converters;

    public abstract class DORRAVELResourcesValueConverter<TFrom, TTo> : MvxValueConverter<TFrom, TTo>
    {
        protected IStringResources StringResources;

        protected DORRAVELResourcesValueConverter()
        {
            // Resolved from the MvvmCross container when the converter is built, so
            // IStringResources must already be registered.
            this.StringResources = Mvx.Resolve<IStringResources>();
        }
    }
}
