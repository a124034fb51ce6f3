/// <summary>
/// What kind of text a resource holds, as found by ResourceTypeResolver.
/// </summary>
public enum ResolveResult
{
    Invalid,
    eqn = Invalid,
    Markup,
    Manifest = Markup,
    eql = Markup,
    Script,
    Html = Script,
    eqm = Script,
    PlainText,
    eqj = PlainText
}
