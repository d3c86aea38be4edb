/*
 * Holds one suggestion's query text, tagged as a counted result or a spelling suggestion depending
 * on which constructor builds it, with ToString giving just the query.
 */
using System;

namespace GoogleSuggestTest
{
	internal class GoogleSuggestItem
	{
		private string query;
		private long count = 0;
		private GoogleSuggestItemType type = GoogleSuggestItemType.Count;

		public GoogleSuggestItem(string query, long count)
		{
			this.query = query;
			this.count = count;
			this.type = GoogleSuggestItemType.Count;
		}
		/// <summary>
		/// Count keeps its initial value of 0 here, since only the type is set.
		/// </summary>
		public GoogleSuggestItem(string query)
		{
			this.query = query;
			this.type = GoogleSuggestItemType.Spelling;
		}

		public string Query {
			get { return query;  }
		}
		public long Count {
			get { return count; }
			set { count = value; }
		}
		public GoogleSuggestItemType Type {
			get { return type; }
			set { type = value; }
		}
		public override string ToString()
		{
			return this.query;
		}
	}
}
