/// <summary>
/// Reenvía la transformación de líneas al destino del búfer de texto.
/// </summary>
public sealed class CommandForwarder : LineTransform
{
    protected override void TransformLines(TextBuffer buffer, int start, int count)
    {
        // Passes the same line range to the buffer's target unchanged.
        buffer.GetTarget().Remove(editor, start, count);
    }
}
