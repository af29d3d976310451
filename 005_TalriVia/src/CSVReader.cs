namespace TalriVia
{
	using Microsoft.VisualBasic.FileIO;

	/// <summary>
	/// Reads a broadcast list. Its first line names the columns (as FieldMatchImport shows them), so Open skips it.
	/// </summary>
	public class CSVReader
	{
		private TextFieldParser Parser;

		public void Open(string path)
		{
			Parser = new TextFieldParser(path);
			Parser.TextFieldType = FieldType.Delimited;
			Parser.SetDelimiters(",");
			Parser.HasFieldsEnclosedInQuotes = true;
			if (!Parser.EndOfData)
				Parser.ReadFields(); // header line
		}

		/// <summary>
		/// The next record's fields, or null at the end of the list.
		/// </summary>
		public string[] ReadEntry()
		{
			if (Parser.EndOfData)
				return null;
			return Parser.ReadFields();
		}

		public void Close()
		{
			Parser.Close();
		}
	}
}
