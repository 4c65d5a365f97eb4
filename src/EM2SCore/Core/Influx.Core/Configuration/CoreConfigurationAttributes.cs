/*
 * Property validation attributes. One checks the sign of numeric and TimeSpan values, one requires
 * entity references to carry an Id, and one limits strings to a printable ASCII range. Each
 * accepts value types it does not handle.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Em2s.Configuration
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class PositiveValueAttribute : ValidationAttribute
	{
		public PositiveValueAttribute()
			: this(allowZero: true)
		{
		}

		/// <summary>
		/// The parameterless constructor chains with allowZero true, so zero is accepted by
		/// default.
		/// </summary>
		private readonly bool allowZero = true;
		public PositiveValueAttribute(bool allowZero)
		{
			this.allowZero = allowZero;
		}

		public bool AllowZero { get => allowZero; }

		/// <summary>
		/// Only double, int and TimeSpan are checked; null and any other type pass. For example,
		/// with allowZero false, 0 and -1 fail and 1 passes. A double NaN fails both comparisons
		/// and is invalid.
		/// </summary>
		public override bool IsValid(object? value)
		{
			if (value is double doubleValue)
			{
				if (allowZero)
					return doubleValue >= 0;
				else
					return doubleValue > 0;
			}
			if (value is int intValue)
			{
				if (allowZero)
					return intValue >= 0;
				else
					return intValue > 0;
			}
			if (value is TimeSpan timeSpan)
			{
				if (allowZero)
					return timeSpan >= TimeSpan.Zero;
				else
					return timeSpan > TimeSpan.Zero;
			}
			return true;
		}
	}

	/// <summary>
	/// Require an entity reference to be not null and identify a valid entity.
	/// The reference should reference an object of a type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class RequiredEntityReferenceAttribute : ValidationAttribute
	{
		/// <summary>
		/// Null fails; an IEntityReference is valid only when its Id is set; any other non-null
		/// value passes so that custom validation can handle it.
		/// </summary>
		public override bool IsValid([NotNullWhen(true)]object? value)
		{
			if (value == null)
				return false;

			// Check if the value is an entity reference
			if (value is IEntityReference reference)
			{
				return reference.Id != null;
			}

			//Let a custom validation occur for other cases !
			return true;
		}
	}

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
	public class StandardASCIIStringAttribute : ValidationAttribute
	{
		public StandardASCIIStringAttribute() : base()
		{

		}

		/// <summary>
		/// Each char must lie from 32 through 125 inclusive. Control characters below 32 fail, as
		/// do '~' (126) and any non-ASCII character. An empty string or a non-string value is
		/// valid.
		/// </summary>
		public override bool IsValid(object? value)
		{
			if (value is string stringValue)
			{
				const byte referenceASCIIControlCharacter = 32;
				const byte referenceASCIICharacter = 125;

				for (var i = 0; i < stringValue.Length; i++)
				{
					var current = stringValue[i];

					if (current < referenceASCIIControlCharacter)
						return false;

					if (current > referenceASCIICharacter)
						return false;
				}
				return true;
			}
			else
			{
				return true;
			}
		}
	}
}
