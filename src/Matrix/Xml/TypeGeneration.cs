namespace Matrix.Xml
{
	#region << Enums >>
	/// <summary>
	/// Enum, which defines a how XmppXElements or derived XmppXElements are instantiated.
	/// </summary>
	public enum TypeGeneration
	{
        /// <summary>
        /// Activator is 0, so it is the default when no strategy is chosen.
        /// </summary>
        Activator,

		CompiledLambda
	}
	#endregion
}
