/*
 * Returns the Description attribute text of a TPTable enum member, or an empty string when that
 * member carries none.
 */
using System.ComponentModel;


namespace Synoro.Products.TourPlanner.Model {
	public static class EnumExtensions {
		public static string Name(this TPTable val) {
			DescriptionAttribute[] attributes = (DescriptionAttribute[])val.GetType().GetField(val.ToString()).GetCustomAttributes(typeof (DescriptionAttribute), false);
			return (attributes.Length > 0) ? attributes[0].Description : string.Empty;
		}

	}
}
