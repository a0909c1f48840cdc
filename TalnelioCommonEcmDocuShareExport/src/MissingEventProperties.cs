namespace Talnelio.Common.EcmDocuShareExporter
{
	/// <summary>
	/// The missing event properties.
	/// </summary>
	public struct MissingEventProperties
	{
        /// <summary>
        /// The title.
        /// </summary>
        public string Title;

        /// <summary>
        /// The description.
        /// </summary>
        public string Description;

        /// <summary>
        /// The repeat type.
        /// </summary>
        public string RepeatType;
	}

}
