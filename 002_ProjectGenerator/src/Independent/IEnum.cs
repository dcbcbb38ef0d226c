namespace ProjectGenerator.Independent {
	/// <summary>
	/// Interface describing an enum of various types for use in the parsing system.
	/// </summary>
	public interface IEnum {
		string EnumToString();

		/// <summary>
		/// EnumToString gives the text form, and Match tests a raw string against it.
		/// </summary>
		bool Match( string val );
	}
}
