/// <summary>
/// One property of a form component: its name and its value as read from the form resource.
/// </summary>
public sealed class ComponentField
{
    public string Name;
    public object Tag;
    public ValueDescriptor Value;

    public string ddg
    {
        get { return this.Name; }
        set { this.Name = value; }
    }

    public ValueDescriptor ddi
    {
        get { return this.Value; }
        set { this.Value = value; }
    }
}
