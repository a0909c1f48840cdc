/*
 * Holds the definition of one custom property: its name, its database column, a numeric type code,
 * a label, flags, a default value and a table of choices. Every member can be set freely.
 */
using System;
using System.Collections.Generic;

namespace Talnelio.Common.EcmDocuShareExporter
{
	public class DocusharePropertyDefinition
	{
		public string PropertyName
		{
			get;
			set;
		}

		public string DbColumnName
		{
			get;
			set;
		}

		/// <summary>
		/// The field is filled in per instance, so it starts empty and not null, but as a public
		/// field it can still be replaced.
		/// </summary>
		public Dictionary<string, object> Choices = new Dictionary<string, object>();

		public int Type
		{
			get;
			set;
		}

		public bool IsSystemDefined
		{
			get;
			set;
		}

		public string Label
		{
			get;
			set;
		}

		public bool IsRequired
		{
			get;
			set;
		}

		public bool IsMultiValued
		{
			get;
			set;
		}

		public string DefaultValue
		{
			get;
			set;
		}

		public DocusharePropertyDefinition()
		{
		}
	}
}
