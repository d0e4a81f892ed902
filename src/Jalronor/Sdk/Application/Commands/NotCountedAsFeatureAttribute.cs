namespace Jalronor.Sdk.Application.Commands;

/// <summary>Marks a message that the count of features used leaves out.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class NotCountedAsFeatureAttribute : Attribute;
