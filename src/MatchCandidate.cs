/*
 * Plain holder with public fields; Index stays -1 until assigned.
 */
using System;

internal sealed class MatchCandidate
{
	public ConfigNode Source;
	public ComponentField Target;
	public GroupEntry Pattern;
	public int Index = -1;
}
