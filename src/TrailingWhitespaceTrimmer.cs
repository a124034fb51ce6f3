using System;

public sealed class TrailingWhitespaceTrimmer : LineTransform {
	public TrailingWhitespaceTrimmer() {
	}
	protected override void TransformLines(TextBuffer buffer, int startLine, int endLine) {
		// Lines are processed bottom-up, so removing characters does not move the start of lines
		// still to be processed.
		for (int i = endLine; i>=startLine; i--) {
			TextBlock block = buffer.GetLine(i);
			int num = 0;
			int num2 = block.GetOffset()+block.GetTextLength()-1;
			// Example: with offset 10, text length 5 and two trailing spaces, characters 13 and
			// 14 are removed.
			while (num2>=block.GetOffset() && char.IsWhiteSpace(buffer.GetChar(num2))) {
				num++;
				num2--;
			}
			if (num>0) {
				buffer.Remove(block.GetOffset()+block.GetTextLength()-num, num);
			}
		}
	}
}
