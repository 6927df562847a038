#pragma warning disable CS0649
using System.Globalization;
using System.Reflection;
using Dorvara.Utilities.Database;
using Xunit;

[Config(Name = "Records", Tag = "Key,Code")]
internal class DescribedRecord : PersistentInformation
{
    [Field(Pattern = "^[a-z]+$", Required = true, MaxLength = 20, ValueType = FieldKind.Optional)]
    public string Code;
    [Field] public ReferenceValue Color;
    [Field] public LocalizedText Title;
    [Field] public DescribedRecord Parent;
    [Label("Note")] public string Remark;
    [Label] public string Extra { get; set; }

    [Label("Find")]
    public QueryResult Search(ImportSettings settings, string[] values) { return null; }
}

public class DescriptorTests
{
    [Fact]
    public void DescriptorBindsFieldsLabelsAndQueriesFromTheAttributes()
    {
        var descriptor = new PersistentInformationDescriptor(typeof(DescribedRecord));
        var bindings = descriptor.GetBindings();

        Assert.Equal(MemberKind.Field, bindings["Code"].GetKind());
        var code = (Field)bindings["Code"].GetSource();
        Assert.True(code.IsRequired() && code.GetPattern().IsMatch("ABC") && !code.GetPattern().IsMatch("a1"));
        Assert.Equal(20, code.GetLength());
        Assert.Equal(FieldKind.Optional, code.GetKind());
        Assert.Equal(AccessLevel.Private, code.GetWriteAccess());
        Assert.Equal(FieldKind.Normal, ((Field)bindings["Color"].GetSource()).GetKind());
        Assert.Same(bindings["Color"].GetSource(), descriptor.GetPrimaryFields()["Color"]);
        Assert.Same(bindings["Title"].GetSource(), descriptor.GetSecondaryFields()["Title"]);
        Assert.Equal(new[] { "Code", "Parent" }, descriptor.GetFields().Keys);
        Assert.Equal("KeyParent", descriptor.GetFields()["Parent"].GetName());

        Assert.Equal(MemberKind.FieldInfo, bindings["Note"].GetKind());
        Assert.Equal("Remark", ((FieldInfo)bindings["Note"].GetSource()).Name);
        Assert.Equal(MemberKind.PropertyInfo, bindings["Extra"].GetKind());
        Assert.IsAssignableFrom<PropertyInfo>(bindings["Extra"].GetSource());
        Assert.Equal("Search", descriptor.GetMethodMap()["Find"].Name);

        Assert.Equal("Records", descriptor.GetDisplayName());
        Assert.Equal("DescribedRecordID", descriptor.GetCategoryName());
        Assert.Equal(new[] { "Key", "Code" }, descriptor.GetTags());
        Assert.True(descriptor.IsEnabled() && descriptor.CanSerialize());
    }
}
