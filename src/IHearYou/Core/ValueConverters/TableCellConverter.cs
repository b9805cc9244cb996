/*
 * Base for converters that turn grouped items into table content. Subclasses build a header per
 * group, with its index and collapsed state, and a cell per item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using DORRAVEL.IHearYou.Helpers;

using MvvmCross.Platform.Converters;

namespace DORRAVEL.IHearYou.Core.ValueConverters
{
	public abstract class TableCellConverter<T1, T2, T3> : MvxValueConverter
	{
		protected abstract T3 CreateHeader(IEnumerable<T1> group, int idx, bool collapsed);
		protected abstract T2 CreateCell(T1 item, int groupidx, int idx);

		/// <summary>
		/// This is a separate abstract overload over sequences of groups, not an override of the
		/// base object-typed Convert.
		/// </summary>
		protected abstract object Convert(IEnumerable<IEnumerable<T1>> value, Type targetType, object parameter, CultureInfo culture);
	}
}
