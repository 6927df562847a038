/*
 * Builds a reflection map of a persistent type from the public instance members declared on that
 * type itself. The constructor does all the work. Fields carrying FieldAttribute become Field
 * entries, split by field type into three dictionaries. Labelled fields, labelled properties and
 * labelled methods become named bindings or actions. Aliased properties are indexed by each alias.
 * A ConfigAttribute on the type overrides naming, flags and tags. After construction the object is
 * only read through its getters, which hand out the live dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Dorvara.Utilities.Database
{
	internal sealed class PersistentInformationDescriptor
	{
		private Type type;
		private bool isEnabled = true;
		private bool canSerialize = true;
		private string displayName;
		private string collectionName;
		private string categoryName;
		/// <summary>
		/// Attributed fields whose type is neither ReferenceValue nor LocalizedText, keyed by the
		/// declared field name.
		/// </summary>
		private Dictionary<string, Field> fields;
		/// <summary>
		/// Named members reachable by label: attributed fields keyed by field name, and labelled
		/// fields and properties keyed by label, or by member name when the label is null. All of
		/// these share one key space, so a repeated key makes Dictionary.Add throw during
		/// construction.
		/// </summary>
		private Dictionary<string, DescriptorField> bindings;
		/// <summary>
		/// Labelled public methods, keyed by label or by method name.
		/// </summary>
		private Dictionary<string, MethodInfo> methodMap;
		/// <summary>
		/// Attributed fields of type ReferenceValue.
		/// </summary>
		private Dictionary<string, Field> primaryFields;
		/// <summary>
		/// Attributed fields of type LocalizedText.
		/// </summary>
		private Dictionary<string, Field> secondaryFields;
		/// <summary>
		/// Properties keyed by every alias in their AliasAttribute; a property that also has a
		/// label is bound instead and is not added here.
		/// </summary>
		private Dictionary<string, PropertyInfo> propertyMap;
		private string[] tags;

		public PersistentInformationDescriptor(Type type)
		{
			// Default tag set, replaced only when the type carries a ConfigAttribute.
			this.SetTags(new string[] { "Key" });
			this.type = type;

			// Examine public fields:
			FieldInfo[] publicFields = type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

			// Examine public methods:
			MethodInfo[] publicMethods = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

			// Examine public properties:
			PropertyInfo[] publicProperties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);

			// The dictionaries must exist before the passes below, which add to them through the
			// getters.
			this.SetFields(new Dictionary<string, Field>());
			this.SetBindings(new Dictionary<string, DescriptorField>());
			this.SetMethodMap(new Dictionary<string, MethodInfo>());
			this.SetPrimaryFields(new Dictionary<string, Field>());
			this.SetSecondaryFields(new Dictionary<string, Field>());
			this.SetPropertyMap(new Dictionary<string, PropertyInfo>());

			// First pass:
			foreach (FieldInfo fieldInfo in publicFields)
			{
				Type fieldType = fieldInfo.FieldType;

				LabelAttribute[] labelAttributes = (LabelAttribute[])fieldInfo.GetCustomAttributes(typeof(LabelAttribute), false);
				FieldAttribute[] fieldAttributes = (FieldAttribute[])fieldInfo.GetCustomAttributes(typeof(FieldAttribute), false);

				if (ArrayUtil.HasItems<FieldAttribute>(fieldAttributes))
				{
					// Only the first FieldAttribute is used; any others on the same field are
					// ignored.
					FieldAttribute fieldAttribute = fieldAttributes.First();
					Field field = new Field();

					field.SetFieldInfo(fieldInfo);
					field.SetReadAccess(fieldAttribute.ReadAccess);
					field.SetWriteAccess(fieldAttribute.WriteAccess);
					// Pattern is optional; when present it is compiled once here and matches
					// case-insensitively.
					if (fieldAttributes[0].Pattern != null)
						field.SetPattern(new Regex(fieldAttribute.Pattern, RegexOptions.Compiled | RegexOptions.IgnoreCase));
					field.SetFormat(fieldAttribute.Format);
					field.SetRequired(fieldAttribute.Required);
					field.SetKind(fieldAttribute.ValueType);
					field.SetLength(fieldAttribute.MaxLength);
					field.SetIgnored(fieldAttribute.Ignored);
					field.SetReadOnly(fieldAttribute.ReadOnly);
					// A field holding another persistent object gets a key-style name: for a field
					// "owner", the first letter is upper-cased and "Key" is prefixed, giving
					// "KeyOwner", while the column name below stays "owner". A field typed exactly
					// PersistentInformation does not qualify, since IsSubclassOf excludes the type
					// itself.
					if (fieldType.IsSubclassOf(typeof (PersistentInformation)))
					{
						field.SetName("Key" + fieldInfo.Name[0].ToString().ToUpper() + fieldInfo.Name.Remove(0, 1));
					}
					else
					{
						field.SetName(fieldInfo.Name);
						// A field named exactly "System" has its write access forced to
						// AccessLevel.System, overriding the WriteAccess copied from the attribute
						// above.
						if (field.GetName() == "System")
						{
							field.SetWriteAccess(AccessLevel.System);
						}
					}
					field.SetColumnName(fieldInfo.Name);

					// Determine if this field is a reference value:
					if (fieldType == typeof(ReferenceValue))
					{
						// Each attributed field lands in exactly one of the three maps, chosen by
						// exact type equality, so subclasses of ReferenceValue or LocalizedText
						// fall into the general fields map.
						this.GetPrimaryFields().Add(fieldInfo.Name, field);
					}

					// Determine if this field is a localized text:
					else if (fieldType == typeof(LocalizedText))
					{
						this.GetSecondaryFields().Add(fieldInfo.Name, field);
					}
					else
					{
						this.GetFields().Add(fieldInfo.Name, field);
					}

					// Every attributed field also gets a binding keyed by its raw field name,
					// whichever map it went into.
					DescriptorField binding = new DescriptorField();
					binding.SetKind(MemberKind.Field);
					binding.SetSource(field);
					this.GetBindings().Add(fieldInfo.Name, binding);
				}

				// A labelled field without a field attribute is bound directly:
				else if (labelAttributes.Length > 0)
				{
					DescriptorField binding = new DescriptorField();
					binding.SetKind(MemberKind.FieldInfo);
					binding.SetSource(fieldInfo);
					this.GetBindings().Add(labelAttributes[0].GetLabel() != null ? labelAttributes[0].GetLabel() : fieldInfo.Name, binding);
				}
			}

			// Examine public methods:
			foreach (MethodInfo methodInfo in publicMethods)
			{
				LabelAttribute[] labelAttributes = (LabelAttribute[]) methodInfo.GetCustomAttributes(typeof(LabelAttribute), false);
				
				if (labelAttributes.Length > 0)
				{
					ParameterInfo[] parameters = methodInfo.GetParameters();

					// A labelled method must have exactly the shape QueryResult M(ImportSettings,
					// string[]); any other labelled public method aborts construction of the whole
					// descriptor.
					if (methodInfo.ReturnType != typeof(QueryResult) || parameters.Length != 2 || parameters[0].ParameterType != typeof(ImportSettings) || parameters[1].ParameterType != typeof(String[]))
						throw new ApplicationException("Invalid method signature for persistent action: " + methodInfo.Name);

					string name = null;

					if (labelAttributes[0].GetLabel() != null)
						name = labelAttributes[0].GetLabel();
					else
						name = methodInfo.Name;

					this.GetMethodMap().Add(name, methodInfo);
				}
			}

			// Examine public properties:
			foreach (PropertyInfo propertyInfo in publicProperties)
			{
				LabelAttribute[] labelAttributes = (LabelAttribute[])propertyInfo.GetCustomAttributes(typeof(LabelAttribute), false);
				AliasAttribute[] aliasAttributes = (AliasAttribute[])propertyInfo.GetCustomAttributes(typeof(AliasAttribute), false);

				if (labelAttributes.Length > 0)
				{
					DescriptorField binding = new DescriptorField();
					binding.SetKind(MemberKind.PropertyInfo);
					binding.SetSource(propertyInfo);
					this.GetBindings().Add(labelAttributes[0].GetLabel() != null ? labelAttributes[0].GetLabel() : propertyInfo.Name, binding);
				}
				else if (aliasAttributes.Length > 0)
				{
					foreach (string alias in aliasAttributes[0].GetValues())
						this.GetPropertyMap().Add(alias, propertyInfo);
				}
			}

			// Type attributes:
			{
				ConfigAttribute[] configAttributes = (ConfigAttribute[]) type.GetCustomAttributes(typeof(ConfigAttribute), false);
			
				if (ArrayUtil.HasItems<ConfigAttribute>(configAttributes))
				{
					ConfigAttribute configAttribute = configAttributes.First();
					
					displayName    = configAttribute.Name;
					collectionName = configAttribute.Group;
					categoryName   = configAttribute.Note;
					canSerialize   = configAttribute.Visible;
					isEnabled      = configAttribute.Enabled;
					// Tags are split on commas without trimming, so "a, b" yields "a" and " b";
					// Tag must be non-null here.
					this.SetTags(configAttribute.Tag.Split(new char[] { ',' }));
				}
			}
		}

		public bool IsEnabled()
		{
			return isEnabled;
		}

		public bool CanSerialize()
		{
			return canSerialize;
		}

		/// <summary>
		/// Falls back to the bare type name when no ConfigAttribute supplied a Name.
		/// </summary>
		public string GetDisplayName()
		{
			if (displayName == null)
			{
				return this.type.Name;
			}
			else
			{
				return displayName;
			}
		}

		public string GetCollectionName()
		{
			if (collectionName == null)
			{
				return this.type.Name;
			}
			else
			{
				return collectionName;
			}
		}

		/// <summary>
		/// Falls back to the type name plus "ID"; for example, a type named Customer yields
		/// "CustomerID".
		/// </summary>
		public string GetCategoryName()
		{
			if (categoryName == null)
			{
				return this.type.Name + "ID";
			}
			else
			{
				return categoryName;
			}
		}

		/// <summary>
		/// Returns the live dictionary, so changes made by a caller are seen by every other user of
		/// this descriptor.
		/// </summary>
		public Dictionary<string, Field> GetFields()
		{
			return fields;
		}

		private void SetFields(Dictionary<string, Field> value)
		{
			fields = value;
		}

		public Dictionary<string, DescriptorField> GetBindings()
		{
			return bindings;
		}

		private void SetBindings(Dictionary<string, DescriptorField> value)
		{
			bindings = value;
		}

		public Dictionary<string, MethodInfo> GetMethodMap()
		{
			return methodMap;
		}

		private void SetMethodMap(Dictionary<string, MethodInfo> value)
		{
			methodMap = value;
		}

		public Dictionary<string, Field> GetPrimaryFields()
		{
			return primaryFields;
		}

		private void SetPrimaryFields(Dictionary<string, Field> value)
		{
			primaryFields = value;
		}

		public Dictionary<string, Field> GetSecondaryFields()
		{
			return secondaryFields;
		}

		private void SetSecondaryFields(Dictionary<string, Field> value)
		{
			secondaryFields = value;
		}

		public Dictionary<string, PropertyInfo> GetPropertyMap()
		{
			return propertyMap;
		}

		private void SetPropertyMap(Dictionary<string, PropertyInfo> value)
		{
			propertyMap = value;
		}

		public string[] GetTags()
		{
			return tags;
		}

		private void SetTags(string[] value)
		{
			tags = value;
		}
	}
}
