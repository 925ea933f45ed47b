namespace Install
{
	/// <summary>
	/// How DrawControlButtons shows Previous and Next: drawn and clickable, drawn grey, or left out.
	/// </summary>
	internal enum ButtonState
	{
		Enabled,
		Disabled,
		NotPresent
	}
}
