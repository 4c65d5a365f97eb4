// Stand-in for the Em2s configurator's form metadata: builders declare, per entity type, which fields
// the configuration form shows (in which groups, read-only, required...); the service records it.
using System.Linq.Expressions;

namespace Lordetro.Em2s.Configuration.Services
{
    /// <summary>What happens to the fields a form does not name.</summary>
    public enum AllFieldsBehavior
    {
        /// <summary>Fields not named are shown after the named ones.</summary>
        Implicit,
        /// <summary>Only the named fields are shown.</summary>
        Explicit,
        ShowAll,
        UseExplicitShow,
        Hide,
    }

    public enum FormFieldMode
    {
        Shown,
        Hidden,
        ReadOnly,
        Required,
        ReadOnlyCollection,
    }

    /// <summary>One field of a form.</summary>
    public sealed class FormFieldMetadata
    {
        public FormFieldMetadata(string name, FormFieldMode mode, FormGroupMetadata group, bool isAdvanced)
        {
            Name = name;
            Mode = mode;
            Group = group;
            IsAdvanced = isAdvanced;
        }

        public string Name { get; }

        public FormFieldMode Mode { get; internal set; }

        public FormGroupMetadata Group { get; internal set; }

        public bool IsAdvanced { get; internal set; }
    }

    /// <summary>A group of fields of a form.</summary>
    public sealed class FormGroupMetadata
    {
        public FormGroupMetadata(string name, bool isExpanded, int order)
        {
            Name = name;
            IsExpanded = isExpanded;
            Order = order;
        }

        public string Name { get; }

        public bool IsExpanded { get; }

        public int Order { get; }
    }

    /// <summary>The form of one type.</summary>
    public sealed class FormMetadata
    {
        private readonly List<FormFieldMetadata> fields = new List<FormFieldMetadata>();
        private readonly List<FormGroupMetadata> groups = new List<FormGroupMetadata>();

        public FormMetadata(Type type, AllFieldsBehavior behavior)
        {
            Type = type;
            Behavior = behavior;
        }

        public Type Type { get; }

        public AllFieldsBehavior Behavior { get; internal set; }

        public bool UseTableModeInArray { get; internal set; }

        public bool IsDropDownList { get; internal set; }

        public IReadOnlyList<FormFieldMetadata> Fields => fields;

        public IReadOnlyList<FormGroupMetadata> Groups => groups;

        public FormFieldMetadata GetField(string name) => fields.FirstOrDefault(f => f.Name == name);

        internal void SetField(string name, FormFieldMode mode, FormGroupMetadata group, bool isAdvanced)
        {
            FormFieldMetadata field = GetField(name);
            if (field == null)
            {
                fields.Add(new FormFieldMetadata(name, mode, group, isAdvanced));
            }
            else
            {
                field.Mode = mode;
                field.Group = group ?? field.Group;
                field.IsAdvanced = isAdvanced;
            }
        }

        internal void AddGroup(FormGroupMetadata group) => groups.Add(group);
    }

    /// <summary>Declares the forms of entity types.</summary>
    public partial interface IFormMetadataBuilder
    {
        void Configure(IFormMetadataService metadataService);
    }

    /// <summary>Records the forms.</summary>
    public partial interface IFormMetadataService
    {
        /// <summary>Starts (or continues) the form of a type.</summary>
        FormMetadataBuilder<T> ForType<T>(AllFieldsBehavior behavior = AllFieldsBehavior.Implicit) where T : class;

        bool TryGetFormMetadata(Type type, out FormMetadata metadata);

        IReadOnlyList<FormMetadata> Forms { get; }
    }

    public partial class FormMetadataService : IFormMetadataService
    {
        private readonly Dictionary<Type, FormMetadata> forms = new Dictionary<Type, FormMetadata>();

        /// <summary>Creates the service and runs the builders on it.</summary>
        public static FormMetadataService Build(IEnumerable<IFormMetadataBuilder> builders)
        {
            var service = new FormMetadataService();
            foreach (IFormMetadataBuilder builder in builders)
            {
                builder.Configure(service);
            }
            return service;
        }

        public IReadOnlyList<FormMetadata> Forms => forms.Values.ToList();

        public FormMetadataBuilder<T> ForType<T>(AllFieldsBehavior behavior = AllFieldsBehavior.Implicit) where T : class
        {
            if (!forms.TryGetValue(typeof(T), out FormMetadata metadata))
            {
                metadata = new FormMetadata(typeof(T), behavior);
                forms.Add(typeof(T), metadata);
            }
            else
            {
                metadata.Behavior = behavior;
            }
            return new FormMetadataBuilder<T>(metadata);
        }

        public bool TryGetFormMetadata(Type type, out FormMetadata metadata) => forms.TryGetValue(type, out metadata);
    }

    /// <summary>Declares the fields of the form of T.</summary>
    public partial class FormMetadataBuilder<T>
        where T : class
    {
        private FormGroupMetadata currentGroup;
        private bool inAdvancedSection;

        public FormMetadataBuilder(FormMetadata metadata)
        {
            Metadata = metadata;
        }

        public FormMetadata Metadata { get; }

        public FormMetadataBuilder<T> Show<TProperty>(Expression<Func<T, TProperty>> property) => Set(property, FormFieldMode.Shown);

        public FormMetadataBuilder<T> Hide<TProperty>(Expression<Func<T, TProperty>> property) => Set(property, FormFieldMode.Hidden);

        public FormMetadataBuilder<T> ShowReadOnly<TProperty>(Expression<Func<T, TProperty>> property) => Set(property, FormFieldMode.ReadOnly);

        public FormMetadataBuilder<T> ShowRequired<TProperty>(Expression<Func<T, TProperty>> property) => Set(property, FormFieldMode.Required);

        public FormMetadataBuilder<T> ShowReadOnlyCollection<TProperty>(Expression<Func<T, TProperty>> property) => Set(property, FormFieldMode.ReadOnlyCollection);

        public FormMetadataBuilder<T> BeginGroup(string name, bool isExpanded = true, int order = 0)
        {
            currentGroup = new FormGroupMetadata(name, isExpanded, order);
            Metadata.AddGroup(currentGroup);
            return this;
        }

        public FormMetadataBuilder<T> EndGroup()
        {
            currentGroup = null;
            return this;
        }

        public FormMetadataBuilder<T> BeginAdvancedSection()
        {
            inAdvancedSection = true;
            return this;
        }

        public FormMetadataBuilder<T> EndAdvancedSection()
        {
            inAdvancedSection = false;
            return this;
        }

        public FormMetadataBuilder<T> UseTableModeInArray(bool useTableMode = true)
        {
            Metadata.UseTableModeInArray = useTableMode;
            return this;
        }

        public FormMetadataBuilder<T> AsDropDownList()
        {
            Metadata.IsDropDownList = true;
            return this;
        }

        private FormMetadataBuilder<T> Set(LambdaExpression property, FormFieldMode mode)
        {
            Metadata.SetField(GetMemberPath(property), mode, currentGroup, inAdvancedSection);
            return this;
        }

        private static string GetMemberPath(LambdaExpression expression)
        {
            var names = new List<string>();
            Expression body = expression.Body;
            while (true)
            {
                switch (body)
                {
                    case UnaryExpression unary:
                        body = unary.Operand;
                        continue;
                    case MemberExpression member:
                        names.Insert(0, member.Member.Name);
                        body = member.Expression;
                        continue;
                }
                break;
            }
            return names.Count == 0 ? expression.Body.ToString() : string.Join(".", names);
        }
    }
}
