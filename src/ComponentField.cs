/// <summary>
/// One property of a form component: its name and its value as read from the form resource.
/// </summary>
public sealed class ComponentField
{
    public string Name;
    public object Tag;
    public ValueDescriptor Value;
}
