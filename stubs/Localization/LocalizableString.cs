// Stand-in for the Em2s platform's localisable text (a fixed text, or a resource key resolved in the current UI culture).
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;

namespace FendaVia.Em2s
{
    /// <summary>
    /// A text shown to users: either a fixed string, or a key of a resource class looked up each time
    /// <see cref="Value"/> is read, in the current UI culture.
    /// </summary>
    public sealed class LocalizableString : IEquatable<LocalizableString>, IComparable<LocalizableString>, IComparable
    {
        private readonly string text;
        private readonly object[] formatArguments;

        private LocalizableString(string text, Type resourceType, string resourceName, object[] formatArguments)
        {
            this.text = text;
            this.ResourceType = resourceType;
            this.ResourceName = resourceName;
            this.formatArguments = formatArguments;
        }

        /// <summary>The empty text.</summary>
        public static LocalizableString Empty { get; } = new LocalizableString(string.Empty, null, null, null);

        /// <summary>The resource class, when the text comes from a resource.</summary>
        public Type ResourceType { get; }

        /// <summary>The resource key, when the text comes from a resource.</summary>
        public string ResourceName { get; }

        /// <summary>True when the text comes from a resource key.</summary>
        public bool IsResource => this.ResourceType is not null;

        /// <summary>The text in the current UI culture.</summary>
        public string Value => this.GetValue(CultureInfo.CurrentUICulture);

        /// <summary>The text in the invariant culture (e.g. for sorting or keys that must not depend on the user).</summary>
        public string InvariantValue => this.GetValue(CultureInfo.InvariantCulture);

        public static LocalizableString FromString(string value)
        {
            return new LocalizableString(value ?? string.Empty, null, null, null);
        }

        public static LocalizableString FromResource(Type resourceType, string resourceName)
        {
            ArgumentNullException.ThrowIfNull(resourceType);
            ArgumentException.ThrowIfNullOrEmpty(resourceName);
            return new LocalizableString(null, resourceType, resourceName, null);
        }

        /// <summary>
        /// From an expression naming a static property of a resource class, e.g. <c>() =&gt; MyResources.Key</c>:
        /// the key is the property name, looked up anew in each culture.
        /// </summary>
        public static LocalizableString FromResource(Expression<Func<string>> resource)
        {
            ArgumentNullException.ThrowIfNull(resource);
            var body = resource.Body;
            while (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member && member.Expression is null && member.Member is PropertyInfo property)
            {
                return FromResource(property.DeclaringType, property.Name);
            }

            // Not a resource property: keep the text the expression gives.
            return FromString(resource.Compile()());
        }

        /// <summary>A text formatted with the current culture each time it is read.</summary>
        public static LocalizableString FromFormatCurrentCulture(string format, params object[] args)
        {
            return new LocalizableString(format ?? string.Empty, null, null, args ?? Array.Empty<object>());
        }

        public string GetValue(CultureInfo culture)
        {
            var value = this.IsResource
                ? ResourceLookup.GetString(this.ResourceType, this.ResourceName, culture)
                : this.text;

            if (this.formatArguments is not null && this.formatArguments.Length > 0)
            {
                value = string.Format(CultureInfo.CurrentCulture, value, this.formatArguments);
            }

            return value;
        }

        public static implicit operator string(LocalizableString value)
        {
            return value?.Value;
        }

        public override string ToString()
        {
            return this.Value;
        }

        public bool Equals(LocalizableString other)
        {
            if (other is null)
            {
                return false;
            }

            if (this.IsResource || other.IsResource)
            {
                return this.ResourceType == other.ResourceType && this.ResourceName == other.ResourceName;
            }

            return string.Equals(this.Value, other.Value, StringComparison.Ordinal);
        }

        /// <summary>Orders by the text users read (<see cref="Value"/>, current culture); null comes first.</summary>
        public int CompareTo(LocalizableString other)
        {
            return other is null ? 1 : string.Compare(this.Value, other.Value, StringComparison.CurrentCulture);
        }

        public int CompareTo(object obj)
        {
            return this.CompareTo(obj as LocalizableString);
        }

        public override bool Equals(object obj)
        {
            return obj is LocalizableString other && this.Equals(other);
        }

        public override int GetHashCode()
        {
            return this.IsResource
                ? HashCode.Combine(this.ResourceType, this.ResourceName)
                : (this.Value ?? string.Empty).GetHashCode(StringComparison.Ordinal);
        }
    }
}
