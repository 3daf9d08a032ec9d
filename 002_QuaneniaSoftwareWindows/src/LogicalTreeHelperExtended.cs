using System.Collections;
using System.Collections.Generic;

namespace QuaneniaSoftware.Windows {
	/// <summary>
	/// Provides helper methods for building logical trees.
	/// </summary>
	public static class LogicalTreeHelperExtended {

		/// <summary>
		/// Returns an enumerator over the items of all specified sources, in order.
		/// </summary>
		/// <param name="sources">Each source is an <see cref="IEnumerator"/>, an <see cref="IEnumerable"/> or <c>null</c>, which is skipped.</param>
		/// <returns>An <see cref="IEnumerator"/> that yields every item of every source.</returns>
		public static IEnumerator Merge(object[] sources) {
			List<object> items = new List<object>();
			if (sources != null) {
				foreach (object source in sources) {
					IEnumerator enumerator = source as IEnumerator;
					if ((enumerator == null) && (source is IEnumerable))
						enumerator = ((IEnumerable)source).GetEnumerator();
					if (enumerator == null)
						continue;
					while (enumerator.MoveNext())
						items.Add(enumerator.Current);
				}
			}
			return items.GetEnumerator();
		}
	}
}
