/*
 * Models a collection-shaped JSON envelope and converts its items' Data into typed results.
 * ToObject round-trips the data through Newtonsoft.Json with one shared settings object. A generic
 * T receives all items as one array, and any other T receives the single item's Data. Every call
 * also passes out the collection's pagination. Error turns its code, title and message into one
 * piece of text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.Diagnostics;

namespace Gallerel.Libraries.Models.Generic.Api.Collection_Json
{
	public class ApiCollection
	{
		[System.ComponentModel.DataAnnotations.Required]
		public Collection Collection { get; set; }

		public T ToObject<T>()
		{
			return this.ToObject<T>(out Pagination pagination);
		}

		/// <summary>
		/// Collection must be set before calling, since every branch reads it; pagination is
		/// assigned from it on each path.
		/// </summary>
		public T ToObject<T>(out Pagination pagination)
		{
			// Any generic T, e.g. List<Foo>, takes this branch; all items' Data go out as one JSON
			// array, so T must be readable from an array.
			if (typeof(T).IsGenericType)
			{
				var list = new List<object>();
				// A collection without items gives an empty list on this path.
				this.Collection.Items?.ForEach(x => list.Add(x.Data));
				pagination = this.Collection.Pagination;
				// The serialize-then-deserialize round trip converts whatever runtime type Data
				// holds into T, using the shared settings both ways.
				return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(list, JSettings), JSettings);
			}
			// A non-generic T needs exactly one item; a null list, no items or two or more items
			// fall through to default(T).
			if (this.Collection.Items != null && this.Collection.Items.Count == 1)
			{
				pagination = this.Collection.Pagination;
				return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this.Collection.Items.FirstOrDefault().Data, JSettings), JSettings);
			}

			// For bool this gives false, for a reference type null.
			pagination = this.Collection.Pagination;
			return default(T);
		}

		// Find a "boolean" in returned list
		public bool ToBolean()
		{
			// bool is not generic, so this reads the single item's Data as a boolean, or gives
			// false when the item count is not one.
			return this.ToObject<bool>(out Pagination pagination);
		}

		/// <summary>
		/// Shared by every conversion: dates are read as DateTimeOffset and written in ISO form as
		/// UTC, and reference loops are skipped instead of raising an error.
		/// </summary>
		private static JsonSerializerSettings JSettings = new JsonSerializerSettings
		{
			DateParseHandling = DateParseHandling.DateTimeOffset
			, DateFormatHandling = DateFormatHandling.IsoDateFormat
			, DateTimeZoneHandling = DateTimeZoneHandling.Utc
			, ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};
	}

	public class Collection
	{
		/// <summary>
		/// Parameterless constructor for JSON deserialization, which then fills the properties.
		/// </summary>
		public Collection()
		{
		}

		/// <summary>
		/// Stores each argument as given, lists by reference and without null checks; Alerts is not
		/// a parameter and stays null.
		/// </summary>
		public Collection(string version, Uri href, List<Item> items, List<Link> links, List<object> queries, Template template, Pagination pagination, Error error)
		{
			this.Version = version;
			this.Href = href;
			this.Items = items;
			this.Links = links;
			this.Queries = queries;
			this.Template = template;
			this.Pagination = pagination;
			this.Error = error;
		}

		[System.ComponentModel.DataAnnotations.Required]
		public string Version { get; set; }

		[System.ComponentModel.DataAnnotations.Required]
		public Uri Href { get; set; }

		/// <summary>
		/// May be null; ToObject then treats the collection as having no items.
		/// </summary>
		public List<Item> Items { get; set; }
		public List<Link> Links { get; set; }
		public List<object> Queries { get; set; }

		public Template Template { get; set; }

		public Pagination Pagination { get; set; }

		public Error Error { get; set; }

		/// <summary>How the portal formats the alerts of this collection.</summary>
		public string Alerts { get; set; }
	}

	public class Error
	{
		[System.ComponentModel.DataAnnotations.Required]
		public string Title { get; set; }

		[System.ComponentModel.DataAnnotations.Required]
		public string Code { get; set; }

		[System.ComponentModel.DataAnnotations.Required]
		public string Message { get; set; }

		public override string ToString()
		{
			// Uses CRLF as the separator.
			return this.ToString("\r\n");
		}

		/// <summary>
		/// Adds the non-blank parts in the order code, title, message, with the separator only
		/// between parts present; e.g. Code "E1", blank Title, Message "bad" and ", " give "Code:
		/// E1, Message: bad".
		/// </summary>
		public string ToString(string separator)
		{
			var sb = new StringBuilder();

			if(!string.IsNullOrWhiteSpace(Code))
				sb.Append($"Code: {Code}");

            if (!string.IsNullOrWhiteSpace(Title))
            {
                if (sb.Length > 0)
                    sb.Append(separator);

                sb.Append($"Title: {Title}");
            }

			if (!string.IsNullOrWhiteSpace(Message))
			{
                if (sb.Length > 0)
                    sb.Append(separator);

                sb.Append($"Message: {Message}");
            }

			if(sb.Length > 0)
				return sb.ToString();

			// When all three are blank, every label is still returned, e.g. "Code: , Title: ,
			// Message: " for ", ", so the result is never empty.
			return $"Code: {separator}Title: {separator}Message: ";
		}
	}

	public class Item
	{
		[System.ComponentModel.DataAnnotations.Required]
		public Uri Href { get; set; }

		public object Data { get; set; }

		public List<Link> Links { get; set; }
	}

	public class Link
	{
		[System.ComponentModel.DataAnnotations.Required]
		public Uri Href { get; set; }

		[System.ComponentModel.DataAnnotations.Required]
		public string Rel { get; set; }

		public string Name { get; set; }
	}

	public class Pagination
	{
		public Pagination() { }

		public Pagination(long totalNumberOfItemsAvailable, int page, int numberOfItems)
		{
			this.TotalNumberOfItemsAvailable = totalNumberOfItemsAvailable;
			this.Page = page;
			this.NumberOfItems = numberOfItems;
		}

		/// <summary>
		/// Page <paramref name="currentPage"/> holding <paramref name="numberOfItems"/> items, or all <paramref name="totalItems"/> when not given.
		/// </summary>
		public Pagination(long totalItems, int currentPage = 1, int? numberOfItems = null)
			: this(totalItems, currentPage, numberOfItems ?? (int)totalItems)
		{
		}

		[System.ComponentModel.DataAnnotations.Required]
		public long TotalNumberOfItemsAvailable { get; set; }

		[System.ComponentModel.DataAnnotations.Required]
		public int Page { get; set; }

		[System.ComponentModel.DataAnnotations.Required]
		public int NumberOfItems { get; set; }
	}

	public class Template
	{
		[System.ComponentModel.DataAnnotations.Required]
		public List<object> data { get; set; }
	}
}
