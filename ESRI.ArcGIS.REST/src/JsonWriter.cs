/*
 * Streams JSON text to a TextWriter through paired start and end calls, tracking how many objects
 * and arrays are open so that a property written outside an object, or an unmatched close, throws.
 * Write methods emit a member with no leading comma, Append methods write a separator first, and
 * Indented variants start a new line at the current indent when pretty output is on. The
 * serializers for ArcGIS server types (layers, fields, domains, geometries, renderers, symbols,
 * geoprocessing values, query and job results) are built only from these primitives. The caller
 * must choose Write or Append correctly for each member. Static helpers escape strings, reformat
 * existing JSON text and insert the shared PrependString, and Dispose flushes and closes the
 * TextWriter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using ESRI.ArcGIS.ADF.ArcGISServer;
using ESRI.ArcGIS.REST.Catalog;
using ESRI.ArcGIS.REST.GPServer;
using ESRI.ArcGIS.REST.MapServer;

namespace ESRI.ArcGIS.REST
{
    using Geometry = ESRI.ArcGIS.ADF.ArcGISServer.Geometry;
	/// <summary>
	/// A low-level class to write JSON data to a Stream, specialized for REST strings
	/// </summary>
	internal class JsonWriter : IDisposable
	{
		/// <summary>
		/// Count of open objects. Property writers throw when it is below 1, the End methods throw
		/// on underflow, and a value of exactly 1 right after StartObject marks the outermost
		/// object, which is the one that receives PrependString.
		/// </summary>
		private int objectCount;
		/// <summary>
		/// Count of open arrays, read only by EndArray and EndArrayIndented to reject a close that
		/// has no matching open.
		/// </summary>
		private int arrayCount;
		/// <summary>
		/// Destination for every write. Dispose flushes and closes it, so once it is passed to the
		/// constructor this instance owns it.
		/// </summary>
		private TextWriter writer;
		/// <summary>
		/// When false, WriteIndentedLine and the indent steps do nothing, and separators and colons
		/// are written without spaces, which gives compact JSON.
		/// </summary>
		private bool pretty;
		/// <summary>
		/// One level of indentation as a run of spaces. IncreaseIndent and DecreaseIndent add or
		/// remove exactly this many characters from curIndent.
		/// </summary>
		private readonly string indent = "";
		/// <summary>
		/// Whitespace written after each newline in pretty mode. It grows by one level for each
		/// open object or array and shrinks by one level on each close.
		/// </summary>
		private string curIndent = "";

		// A string that should be prepended as a property at the beginning of every
		// JSON response
		public static string PrependString { get; set; }

		/// <summary>
		/// Builds the per-level indent from the count: 4 gives four spaces, and 0 or a negative
		/// count gives an empty string, so pretty output still breaks lines but indents nothing.
		/// The string is built even when pretty is false, but only pretty output ever reads it.
		/// </summary>
		public JsonWriter(TextWriter writer, bool pretty, int indent)
		{
			this.writer = writer;
			this.pretty = pretty;
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < indent; i++)
				builder.Append(" ");
			this.indent = builder.ToString();
		}

		/// <summary>
		/// Lets a caller read or restore the running indentation. Setting it skips the balanced
		/// increase and decrease pairs, so a value shorter than one level makes the next
		/// DecreaseIndent throw ArgumentOutOfRangeException from Substring.
		/// </summary>
		internal string CurrentIndent
		{
			get { return curIndent; }
			set { curIndent = value; }
		}

		/// <summary>
		/// Writes JSON produced elsewhere, Prettifing if needed.
		/// </summary>
		public void WriteRawJson(string str)
		{
			// Pretty output reformats the text with PrettifyJson from level 0, using the
			// configured spaces per level, so the embedded JSON is indented from the left margin
			// rather than from curIndent. Compact output is passed through untouched. The depth
			// counters are not changed, so the text must be a complete JSON value.
			string outStr;
			if (pretty)
				outStr = PrettifyJson(0, indent.Length, str);
			else
				outStr = str;
			writer.Write(outStr);
		}

		public void StartObject()
		{
			// The counter is raised before the PrependString test, so that test sees 1 only for
			// the outermost object. A nested object sees 2 or more and gets nothing injected.
			objectCount++;
			writer.Write("{");

			// The indent grows after the brace is written, so the member lines that follow sit one
			// level deeper than the brace.
			if (pretty)
				IncreaseIndent();

			// PrependString becomes the first member of the outermost object and is followed by a
			// separator, so the caller's first property must use a Write method; an Append method
			// would give a double comma. It is injected again whenever the counter returns to 0
			// and a new top-level object starts.
			if (objectCount == 1 && !string.IsNullOrEmpty(PrependString))
			{
				WriteIndentedLine();
				writer.Write(PrependString);
				AddSeparator();
			}
		}

		/// <summary>
		/// The newline comes before the brace, so the brace lands on its own line at the current
		/// level. Use it for the first element of an array or for a value with nothing in front of
		/// it.
		/// </summary>
		public void StartObjectIndented()
		{
			WriteIndentedLine();
			StartObject();
		}

		/// <summary>
		/// Writes the comma, then the newline, then the brace, which is the form for every object
		/// after the first in a list.
		/// </summary>
		public void StartAppendObjectIndented()
		{
			AddSeparatorIndented();
			StartObject();
		}

		/// <summary>
		/// The brace is written straight after the last member, on the same line. Use
		/// EndObjectIndented when the members were written on their own lines.
		/// </summary>
		public void EndObject()
		{
			if (objectCount < 1)
				throw new Exception("EndObject called with no matching StartObject");

			objectCount--;

			if (pretty)
				DecreaseIndent();

			writer.Write("}");
		}

		/// <summary>
		/// The indent shrinks before the newline, so the closing brace lines up with the line that
		/// opened the object. Example with a two-space indent: a member written at "  " is followed
		/// by a newline and a brace at "".
		/// </summary>
		public void EndObjectIndented()
		{
			if (objectCount < 1)
				throw new Exception("EndObjectIndented called with no matching StartObject");

			objectCount--;

			if (pretty)
				DecreaseIndent();
			WriteIndentedLine();

			writer.Write("}");
		}

		/// <summary>
		/// No newline follows the bracket, so the next element stays on the bracket's line unless
		/// the caller moves to a new line.
		/// </summary>
		public void StartArray()
		{
			arrayCount++;
			writer.Write("[");
			if (pretty)
				IncreaseIndent();
		}

		/// <summary>
		/// The newline comes after the bracket, so the first element starts on its own line one
		/// level deeper.
		/// </summary>
		public void StartArrayIndented()
		{
			StartArray();
			WriteIndentedLine();
		}

		public void EndArray()
		{
			if (arrayCount < 1)
				throw new Exception("EndArray called with no matching StartArray");
			arrayCount--;
			if (pretty)
				DecreaseIndent();

			writer.Write("]");
		}

		/// <summary>
		/// Like EndObjectIndented, it shrinks the indent first so the closing bracket aligns with
		/// the line holding the opening bracket.
		/// </summary>
		public void EndArrayIndented()
		{
			if (arrayCount < 1)
				throw new Exception("EndArrayIndented called with no matching StartArray");
			arrayCount--;
			if (pretty)
				DecreaseIndent();
			WriteIndentedLine();

			writer.Write("]");
		}

		// Start a property whose name is str
		public void StartProperty(string name)
		{
			// Writes only the quoted name and the colon, so the value must follow immediately.
			// Pretty output puts a space on each side of the colon, and compact output puts none.
			if (pretty)
				writer.Write(String.Format("\"{0}\" : ", name));
			else
				writer.Write(String.Format("\"{0}\":", name));
		}

		public void StartPropertyIndented(string name)
		{
			WriteIndentedLine();

			StartProperty(name);
		}

		/// <summary>
		/// The comma comes first, so this is only for members after the first one in the current
		/// object. No newline is written.
		/// </summary>
		public void StartAppendProperty(string name)
		{
			AddSeparator();
			StartProperty(name);
		}

		/// <summary>
		/// Comma, then a newline and indent, then the name, which is the usual form for the second
		/// and later members of a pretty object.
		/// </summary>
		public void StartAppendPropertyIndented(string name)
		{
			AddSeparatorIndented();

			StartProperty(name);
		}

		// Writes a name/value pair. Currently string, bool, int, double, DateTime are supported types
		public void WriteProperty(string name, object value)
		{
			// The type tests run in a fixed order: null, then string, then bool, then any value
			// whose ToString text parses as a double, then DateTime, then XmlNode arrays. Anything
			// left over is written as its quoted ToString text. A boxed int 42 yields the text
			// "42", which parses, so it is written as the number 42.
			if (objectCount < 1)
				throw new Exception("WriteProperty called outside of an object");

			if (value == null)
			{
				WriteNullProperty(name);
				return;
			}

			if (value is string)
			{
				WriteProperty(name, (string)value);
				return;
			}
			if (value is bool)
			{
				WriteProperty(name, (bool)value);
				return;
			}
			double localDblValue;
			// ToString and TryParse both use the current culture, so the parsed double matches the
			// original value. The double overload then writes it with the invariant culture, for
			// example 1.5 on a comma-decimal thread.
			if (double.TryParse(value.ToString(), out localDblValue))
			{
				WriteProperty(name, localDblValue);
				return;
			}
			if (value is DateTime)
			{
				WriteProperty(name, (DateTime)value);
				return;
			}

			// XmlNode arrays have no JSON form here and are written as null.
			if (value is System.Xml.XmlNode[])
			{
				WriteNullProperty(name);
				return;
			}

			WriteProperty(name, value.ToString());
		}

		public void WritePropertyIndented(string name, object value)
		{
			WriteIndentedLine();

			WriteProperty(name, value);
		}

		// Appends a name/value pair.
		public void AppendNullPropertyIndented(string name)
		{
			// Writes the separator and a new line, then the null member, so it stands in for an
			// Append call whose value is missing.
			AddSeparatorIndented();

			WriteNullProperty(name);
		}

		public void AppendNullProperty(string name)
		{
			AddSeparator();

			WriteNullProperty(name);
		}

		// Writes out a name/value pair.
		public void WriteNullPropertyIndented(string name)
		{
			// Like WriteNullProperty, but starts on a new indented line in pretty mode.
			WriteIndentedLine();

			writer.Write(String.Format("\"{0}\" : {1}", name, "null"));
		}

		public void WriteNullProperty(string name)
		{
			// Uses the spaced " : " form in compact output as well, and skips the objectCount
			// check that the other property writers make.
			writer.Write(String.Format("\"{0}\" : {1}", name, "null"));
		}

		/// <summary>
		/// Write a null value as part of an Array.
		/// </summary>
		public void WriteNullArrayValue()
		{
			// Writes the literal null with no separator, because the caller places the commas
			// between elements.
			writer.Write("null");
		}

		// Writes out a name/value pair.
		public void WriteProperty(string name, string value)
		{
			// A null string becomes a JSON null rather than an empty string. This test runs before
			// the objectCount check, so a null value is written even outside an object. Other
			// values go through EncodeString, which escapes quotes, backslashes, control
			// characters and angle brackets.
			if (value == null)
			{
				WriteNullProperty(name);
				return;
			}
			if (objectCount < 1)
				throw new Exception("WriteProperty called outside of an object");

			if (pretty)
				writer.Write(String.Format("\"{0}\" : \"{1}\"", name, EncodeString(value)));
			else
				writer.Write(String.Format("\"{0}\":\"{1}\"", name, EncodeString(value)));
		}

		public void WritePropertyIndented(string name, string value)
		{
			WriteIndentedLine();

			WriteProperty(name, value);
		}

		// Writes out a name/value pair.
		public void WriteProperty(string name, int value)
		{
			// Integers are written unquoted, with the pretty or compact colon spacing.
			if (objectCount < 1)
				throw new Exception("WriteProperty called outside of an object");

			if (pretty)
				writer.Write(String.Format("\"{0}\" : {1}", name, value));
			else
				writer.Write(String.Format("\"{0}\":{1}", name, value));
		}

		// Writes out a value to an array.
		public void WriteArrayValue(int value)
		{
			// Writes the bare number with no separator, because the caller supplies the commas.
			writer.Write(string.Format("{0}", value));
		}

		public void WritePropertyIndented(string name, int value)
		{
			WriteIndentedLine();

			WriteProperty(name, value);
		}

		// Writes out a name/value pair.
		public void WriteProperty(string name, bool value)
		{
			// bool.ToString gives True or False, and lowercasing turns these into the JSON
			// literals true and false.
			if (objectCount < 1)
				throw new Exception("WriteProperty called outside of an object");

			if (pretty)
				writer.Write(String.Format("\"{0}\" : {1}", name, value.ToString().ToLower()));
			else
				writer.Write(String.Format("\"{0}\":{1}", name, value.ToString().ToLower()));
		}

		// Writes out a value to an array.
		public void WriteArrayValue(bool value)
		{
			writer.Write(string.Format("\"{0}\"", value.ToString().ToLower()));
		}


		public void WritePropertyIndented(string name, bool value)
		{
			WriteIndentedLine();

			WriteProperty(name, value);
		}

		// Writes out a name/value pair.
		public void WriteProperty(string name, double value)
		{
			// The invariant culture keeps '.' as the decimal mark, so 2.5 is written as 2.5 even
			// on a thread that would format it as 2,5, which would break the JSON.
			if (objectCount < 1)
				throw new Exception("WriteProperty called outside of an object");

			if (pretty)
				writer.Write(String.Format(CultureInfo.InvariantCulture, "\"{0}\" : {1}", name, value));
			else
				writer.Write(String.Format(CultureInfo.InvariantCulture, "\"{0}\":{1}", name, value));
		}

		// Writes out a value to an array.
		public void WriteArrayValue(double value)
		{
			// Uses the invariant culture for the same reason as the double property writer.
			writer.Write(string.Format(CultureInfo.InvariantCulture, "{0}", value));
		}


		public void WritePropertyIndented(string name, double value)
		{
			WriteIndentedLine();

			WriteProperty(name, value);
		}

		/// <summary>
		/// Passes true for useEpochDates.
		/// </summary>
		public void WriteProperty(string name, object o, esriFieldType fieldType)
		{
			WriteProperty(name, o, fieldType, true);
		}

		/// <summary>
		/// Date fields cast o to DateTime, so they must carry a boxed DateTime. With useEpochDates
		/// the value goes through RestUtils.ToMillisecondsSinceEpochUTC and is written as a number.
		/// When it is false the switch reaches the date case, which calls WriteProperty(string,
		/// DateTime) and so applies the same conversion. Numeric field types are written unquoted,
		/// and every other type, such as strings or GUIDs, is written as quoted ToString text.
		/// </summary>
		public void WriteProperty(string name, object o, esriFieldType fieldType, bool useEpochDates)
		{
			if (o == null)
			{
				WriteNullProperty(name);
				return;
			}

			if (fieldType == esriFieldType.esriFieldTypeDate)
			{
				if (useEpochDates && o != null)
				{
					DateTime val = (DateTime)o;
					double doubleVal = RestUtils.ToMillisecondsSinceEpochUTC(val);
					WriteNumericProperty(name, doubleVal);
					return;
				}
			}
			switch (fieldType)
			{
				case esriFieldType.esriFieldTypeOID:
				case esriFieldType.esriFieldTypeDouble:
				case esriFieldType.esriFieldTypeInteger:
				case esriFieldType.esriFieldTypeSingle:
				case esriFieldType.esriFieldTypeSmallInteger:
					// WriteNumericProperty formats the boxed value itself, so an int field stays 7
					// and a double field stays 0.25, with no round trip through double.
					WriteNumericProperty(name, o);
					return;
				case esriFieldType.esriFieldTypeDate:
					var date = (DateTime)o;
					WriteProperty(name, date);
					return;
				default:
					WriteProperty(name, o.ToString());
					return;
			}
		}

		public void WritePropertyIndented(string name, object o, esriFieldType fieldType, bool useEpochDates)
		{
			WriteIndentedLine();

			WriteProperty(name, o, fieldType, useEpochDates);
		}

		/// <summary>
		/// This overload passes false for useEpochDates, while WriteProperty(name, o, fieldType)
		/// passes true.
		/// </summary>
		public void WritePropertyIndented(string name, object o, esriFieldType fieldType)
		{
			WritePropertyIndented(name, o, fieldType, false);
		}

		/// <summary>
		/// Writes any object unquoted with the invariant culture. Being private, it is reached only
		/// from callers in this class that hold numeric values.
		/// </summary>
		private void WriteNumericProperty(string name, object value)
		{
			if (objectCount < 1)
				throw new Exception("WriteProperty called outside of an object");

			if (pretty)
				writer.Write(String.Format(CultureInfo.InvariantCulture, "\"{0}\" : {1}", name, value));
			else
				writer.Write(String.Format(CultureInfo.InvariantCulture, "\"{0}\":{1}", name, value));
		}

		// Writes out a value to an array.
		private void WriteNumericArrayValue(object value)
		{
			writer.Write(string.Format(CultureInfo.InvariantCulture, "{0}", value));
		}

		public void WritePropertyIndented(string name, DateTime time)
		{
			WriteIndentedLine();

			WriteProperty(name, time);
		}

		// Write a property whose value is a date
		public void WriteProperty(string name, DateTime time)
		{
			// The DateTime goes through RestUtils.ToMillisecondsSinceEpochUTC, and the resulting
			// double is written unquoted like any other number.
			double val = RestUtils.ToMillisecondsSinceEpochUTC(time);
			WriteNumericProperty(name, val);
		}

		// Writes out a value to an array.
		public void WriteArrayValue(DateTime time)
		{
			double val = RestUtils.ToMillisecondsSinceEpochUTC(time);
			WriteNumericArrayValue(val);
		}

		/// <summary>
		/// Each Append overload checks objectCount itself before writing the separator, so a call
		/// outside an object throws before a stray comma reaches the stream.
		/// </summary>
		public void AppendProperty(string name, string value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparator();
			WriteProperty(name, value);
		}

		// Writes a name/value pair to the JSON output.
		public void AppendPropertyIndented(string name, string value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparatorIndented();

			WriteProperty(name, value);
		}

		// Writes a name/value pair to the JSON output.
		public void AppendProperty(string name, int value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparator();
			WriteProperty(name, value);
		}

		// Writes a name/value pair to the JSON output.
		public void AppendPropertyIndented(string name, int value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparatorIndented();
			WriteProperty(name, value);
		}

		// Writes a name/value pair to the JSON output.
		public void AppendProperty(string name, bool value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparator();
			WriteProperty(name, value);
		}

		// Writes a name/value pair to the JSON output.
		public void AppendPropertyIndented(string name, bool value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparatorIndented();
			WriteProperty(name, value);
		}

		// Writes a name/value pair to the JSON output.
		public void AppendProperty(string name, double value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparator();
			WriteProperty(name, value);
		}

		// Writes a name/value pair to the JSON output.
		public void AppendPropertyIndented(string name, double value)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparatorIndented();
			WriteProperty(name, value);
		}

		public void AppendPropertyIndented(string name, DateTime time)
		{
			if (objectCount < 1)
				throw new Exception("AppendProperty called outside of an object");

			AddSeparatorIndented();

			WriteProperty(name, time);
		}

		public void AppendPropertyIndented(string name, object o, esriFieldType fieldType)
		{
			AddSeparatorIndented();
			WriteProperty(name, o, fieldType);
		}

		/// <summary>
		/// Unlike the typed Append overloads, this one writes the separator before any check. The
		/// object overload of WriteProperty then makes the objectCount check.
		/// </summary>
		public void AppendPropertyIndented(string name, object value)
		{
			AddSeparatorIndented();

			WriteProperty(name, value);
		}

		/// <summary>
		/// A null string passes through EncodeString, which returns an empty string, so null
		/// becomes "" here. WriteArrayValue(object) writes null instead.
		/// </summary>
		public void WriteArrayValue(string value)
		{
			writer.Write(string.Format("\"{0}\"", EncodeString(value)));
		}

		// Writes out a value to an array.
		public void WriteArrayValue(object value)
		{
			// Follows the same type order as WriteProperty(string, object) and also unwraps
			// GPValue, which is tested last, after the double-parse test on its ToString text.
			// Although it writes an array element, it still throws unless an object is open.
			if (objectCount < 1)
				throw new Exception("WriteProperty called outside of an object");

			if (value == null)
			{
				WriteNullArrayValue();
				return;
			}

			if (value is string)
			{
				WriteArrayValue((string)value);
				return;
			}
			if (value is bool)
			{
				WriteArrayValue((bool)value);
				return;
			}
			double localDblValue;
			if (double.TryParse(value.ToString(), out localDblValue))
			{
				WriteArrayValue(localDblValue);
				return;
			}
			if (value is DateTime)
			{
				WriteArrayValue((DateTime)value);
				return;
			}

			if (value is System.Xml.XmlNode[])
			{
				WriteNullArrayValue();
				return;
			}

			if (value is GPValue)
			{
				WriteArrayValue((GPValue)value);
				return;
			}

			WriteArrayValue(value.ToString());
		}

		// Adds the separator to the JSON to separate objects.
		public void AddSeparator()
		{
			// Pretty output writes ", " and compact output writes ","; neither writes a newline.
			writer.Write(",");
			if (pretty)
				writer.Write(" ");
		}

		// Adds the separator to the JSON to separate objects.
		public void AddSeparatorIndented()
		{
			// The comma is written before the newline, so it stays at the end of the previous line
			// and the next member starts fresh.
			AddSeparator();

			WriteIndentedLine();
		}

		// Increases the indenting amount by the previously set amount
		private void IncreaseIndent()
		{
			curIndent += indent;
		}

		// Decreases the indenting amount by the previously set amount
		private void DecreaseIndent()
		{
			// Removes exactly one level from the end. This relies on each decrease being paired
			// with an earlier IncreaseIndent.
			curIndent = curIndent.Substring(0, curIndent.Length - indent.Length);
		}

		// Writes a newline and indents at the current level
		public void WriteIndentedLine()
		{
			// In compact mode nothing is written, so every Indented method behaves like its plain
			// form.
			if (pretty)
			{
				writer.WriteLine();
				writer.Write(curIndent);
			}
		}


		#region Array functions (write new arrays)

		// Writes a property whose value is a list of objects
		public void WriteArrayProperty<T>(string name, IEnumerable<T> values, bool asStrings)
		{
			// Starts the member on a new indented line. A null or empty sequence gives []. Whether
			// values are numbers or strings is decided once, from the first non-null element, and
			// applied to all later ones. Example: int[] {255, 0, 0, 255} with asStrings false
			// gives [255, 0, 0, 255] on indented lines, and with asStrings true gives ["255", "0",
			// "0", "255"].
			if (objectCount < 1)
				throw new Exception("WriteArrayProperty called outside of an object");

			StartPropertyIndented(name);

			if (values != null)
			{
				// Determine if this array is a list of numbers in order to 
				// properly format (i.e. mayb as strings).
				bool firstIteration = false;
				bool areNumbers = false;
				bool inputIsString = false;
				bool emptyArray = true;

				// The array is opened on the first element rather than up front, so an empty
				// sequence can still be written as a compact [] below.
				foreach (T val in values)
				{
					if (emptyArray)
						StartArrayIndented();
					else
						AddSeparatorIndented();

					// Null elements become null and take no part in the type decision;
					// firstIteration stays false until the first non-null element is seen.
					if (val == null)
						writer.Write("null");
					else
					{
						if (!firstIteration)
						{
							double localDblValue;
							// Numbers are written unquoted with the invariant culture, strings are
							// escaped and quoted, and other types are quoted from ToString without
							// escaping.
							areNumbers = double.TryParse(val.ToString(), out localDblValue) && asStrings == false;
							inputIsString = val.GetType() == typeof(string);
							firstIteration = true;
						}
						if (areNumbers)
							writer.Write(string.Format(CultureInfo.InvariantCulture, "{0}", val));
						else if (inputIsString)
							writer.Write(string.Format("\"{0}\"", EncodeString((string)(object)val)));
						else
							writer.Write(String.Format("\"{0}\"", val));
					}
					emptyArray = false;
				}

				if (emptyArray == true)
				{
					// An empty array was passed in so write an empty array
					StartArray();
					EndArray();
				}
				else
					EndArrayIndented();
			}
			else
			{
				// a null array was passed in....
				StartArray();
				EndArray();
			}
		}

		/// <summary>
		/// Writes a comma but no newline, because WriteArrayProperty starts its own indented line.
		/// </summary>
		public void AppendArrayProperty<T>(string name, IEnumerable<T> values, bool asStrings)
		{
			if (objectCount < 1)
				throw new Exception("WriteArrayProperty called outside of an object");

			AddSeparator();
			WriteArrayProperty(name, values, asStrings);
		}

		// Writes a json array with the start and end time as values
		public void WriteTimeArrayProperty(string name, TimeExtent timeExtent)
		{
			// Writes a two-element array [start, end]. Each side is converted to UTC and then
			// through RestUtils to milliseconds, or written as null when that side is not
			// specified. A null or empty extent becomes a null member instead. Example: a start
			// time without an end gives [start-ms, null].
			if (timeExtent == null || timeExtent.Empty)
			{
				WriteNullProperty("timeExtent");
				return;
			}

			StartPropertyIndented("timeExtent");

			StartArrayIndented();

			if (timeExtent.StartTimeSpecified)
				WriteArrayValue(RestUtils.ToMillisecondsSinceEpochUTC(timeExtent.StartTime.ToUniversalTime()));
			else
				WriteNullArrayValue();

			AddSeparatorIndented();

			if (timeExtent.EndTimeSpecified)
				WriteArrayValue(RestUtils.ToMillisecondsSinceEpochUTC(timeExtent.EndTime.ToUniversalTime()));
			else
				WriteNullArrayValue();

			EndArrayIndented();
		}

		public void AppendTimeArrayProperty(string name, TimeExtent value)
		{
			AddSeparator();

			WriteTimeArrayProperty(name, value);
		}


		// Writes a property whose value is a PropertySet.
		internal void WritePropertySetProperty(string name, PropertySet properties)
		{
			// A null set writes a null member. Otherwise each key and value goes through the
			// object overload, so values whose text parses as a number come out unquoted. A
			// zero-length PropertyArray gives an object holding only a newline before its brace.
			if (properties == null)
			{
				WriteNullProperty(name);
				return;
			}

			if (objectCount < 1)
				throw new Exception("WriteArrayProperty called outside of an object");

			PropertySetProperty[] propertyArray = properties.PropertyArray;
			StartPropertyIndented(name);
			StartObject();
			if (propertyArray.Length > 0)
			{
				for (int i = 0; i < propertyArray.Length; ++i)
				{
					// The separator has no newline, because WritePropertyIndented supplies the
					// line break for each member.
					if (i > 0) AddSeparator();
					WritePropertyIndented(propertyArray[i].Key, propertyArray[i].Value);
				}
			}
			EndObjectIndented();
		}

		// Appends a property whose value is a PropertySet.
		internal void AppendPropertySetProperty(string name, PropertySet properties)
		{
			// The null path writes its own separator through AppendNullPropertyIndented, so both
			// paths emit exactly one leading comma.
			if (properties == null)
			{
				AppendNullPropertyIndented(name);
				return;
			}

			if (objectCount < 1)
				throw new Exception("AppendPropertySetProperty called outside of an object");

			AddSeparator();
			WritePropertySetProperty(name, properties);

		}

		// Writes a property whose value is a list of ServiceDescriptions
		internal void WriteServiceDescriptionsProperty(string name, List<ServiceInfo> services)
		{

			// Expects a non-null list, since Count is read directly. Each service becomes a
			// compact {"name", "type"} object on its own line, and an empty list gives [ then a
			// new line and ].
			if (objectCount < 1)
				throw new Exception("WriteServiceDescriptionProperty called outside of an object");

			StartProperty(name);
			StartArrayIndented();

			if (services.Count > 0)
			{
				for (int i = 0; i < services.Count; ++i)
				{
					if (i > 0) AddSeparatorIndented();

					StartObject();
					WriteProperty("name", services[i].Name);
					AppendProperty("type", services[i].Type);
					EndObject();
				}
			}
			EndArrayIndented();
		}

		// Appends a property whose value is a list of ServiceDescriptions
		internal void AppendServiceDescriptionsProperty(string name, List<ServiceInfo> services)
		{
			if (objectCount < 1)
				throw new Exception("AppendServiceDescriptionProperty called outside of an object");

			AddSeparatorIndented();
			WriteServiceDescriptionsProperty(name, services);
		}

		// Writes a property whose value is a list of MapLayerInfos
		internal void WriteMapLayerInfosProperty(string name, List<LayerNode> layers)
		{
			// The array content comes from WriteLayerNodes, which flattens the layer tree into one
			// list.
			if (objectCount < 1)
				throw new Exception("WriteMapLayerInfosProperty called outside of an object");

			StartProperty(name);

			StartArrayIndented();
			WriteLayerNodes(layers);
			EndArrayIndented();
		}

		// Writes a property whose value is a list of StandaloneTableInfos
		internal void WriteStandAloneTableInfosProperty(string name, StandaloneTableInfo[] tableInfos)
		{
			if (objectCount < 1)
				throw new Exception("WriteStandAloneTableInfosProperty called outside of an object");

			StartProperty(name);
			StartArrayIndented();
			WriteTableInfos(tableInfos);
			EndArrayIndented();
		}

		// Writes a list of LayerNodes.  Any children of the nodes are written out after the nodes
		private void WriteLayerNodes(List<LayerNode> layers)
		{
			// Example: given one top-level node A whose children are B and C, where B has a child
			// D, the objects come out in the order A, B, D, C, with a comma before each object
			// after the first.
			if (layers != null)
			{
				if (layers.Count > 0)
				{
					Boolean first = true;

					foreach (LayerNode node in layers)
					{
						if (first == false)
							AppendLayerNode(node);
						else
							WriteLayerNode(node);
						first = false;
					}
				}
			}
		}

		// Writes a list of StanAloneTableInfos
		private void WriteTableInfos(StandaloneTableInfo[] tableInfos)
		{
			if (tableInfos != null)
			{
				if (tableInfos.Length > 0)
				{
					Boolean first = true;

					foreach (StandaloneTableInfo tableInfo in tableInfos)
					{
						if (first == false)
							AppendTableInfo(tableInfo);
						else
							WriteTableInfo(tableInfo);
						first = false;
					}
				}
			}
		}

		// Appends a layer node
		private void AppendLayerNode(LayerNode layer)
		{
			AddSeparatorIndented();
			WriteLayerNode(layer);
		}

		// Appends a table info
		private void AppendTableInfo(StandaloneTableInfo tableInfo)
		{
			AddSeparatorIndented();
			WriteTableInfo(tableInfo);
		}

		// Writes the layer node as a json object and writes out any children of the layer afterwards
		private void WriteLayerNode(LayerNode layer)
		{
			// Lists only the direct children, as ids in subLayerIds, and then writes those
			// children as full sibling objects after this one's closing brace. defaultVisibility
			// is false when the node has no LayerDescription.
			MapLayerInfo info = layer.MapLayerInfo;


			StartObject();
			WritePropertyIndented("id", layer.LayerID);
			AppendPropertyIndented("name", info.Name);
			AppendPropertyIndented("parentLayerId", info.ParentLayerID);
			AppendPropertyIndented("defaultVisibility", (layer.LayerDescription != null ? layer.LayerDescription.Visible : false));

			StartAppendPropertyIndented("subLayerIds");
			// A node with no children gets subLayerIds null rather than []. Child ids are written
			// as raw integers on one line.
			if (layer.Children.Count == 0)
				writer.Write(@"null");
			else
			{

				Boolean first = true;
				StartArray();
				foreach (LayerNode child in layer.Children)
				{
					if (first == false)
						AddSeparator();
					writer.Write(child.LayerID);
					first = false;
				}
				EndArray();
			}

			AppendPropertyIndented("minScale", layer.MapLayerInfo.MinScale);
			AppendPropertyIndented("maxScale", layer.MapLayerInfo.MaxScale);
			EndObjectIndented();

			// Each child is appended after its parent's closing brace and writes its own children
			// after itself, which gives the depth-first order.
			foreach (LayerNode child in layer.Children)
				AppendLayerNode(child);
		}

		// Writes the table info as a json object
		private void WriteTableInfo(StandaloneTableInfo tableInfo)
		{
			// Standalone tables carry only their id and name.
			StartObject();
			WritePropertyIndented("id", tableInfo.ID);
			AppendPropertyIndented("name", tableInfo.Name);
			EndObjectIndented();
		}

		// Appends a property whose value is a list of MapLayerInfos
		internal void AppendMapLayerInfosProperty(string name, List<LayerNode> layers)
		{
			if (objectCount < 1)
				throw new Exception("AppendMapLayerInfosProperty called outside of an object");

			AddSeparatorIndented();
			WriteMapLayerInfosProperty(name, layers);
		}

		// Appends a property whose value is a list of StandAloneTableInfos
		internal void AppendStandAloneTableInfosProperty(string name, StandaloneTableInfo[] tableInfos)
		{
			if (objectCount < 1)
				throw new Exception("AppendStandAloneTableInfosProperty called outside of an object");

			AddSeparatorIndented();
			WriteStandAloneTableInfosProperty(name, tableInfos);
		}

		// Writes a SpatialReference.
		internal void WriteSpatialReferenceProperty(string name, SpatialReference spatialReference)
		{
			// A null reference writes nothing, not even the name, so the caller must not have
			// written a separator first. AppendSpatialReferenceProperty follows this by adding the
			// comma only for a non-null value. WKID takes priority and is passed through
			// RestUtils.FindOldWkid. WKT is used only without a WKID, and with neither the object
			// is empty.
			if (objectCount < 1)
				throw new Exception("WriteSpatialReferenceProperty called outside of an object");

			if (spatialReference == null)
			{
				return;
			}

			StartProperty(name);
			StartObject();
			if (spatialReference.WKIDSpecified)
			{
				int wkid = RestUtils.FindOldWkid(spatialReference.WKID);
				WritePropertyIndented("wkid", wkid);
			}
			else if (!string.IsNullOrEmpty(spatialReference.WKT))
				WritePropertyIndented("wkt", spatialReference.WKT);
			EndObjectIndented();
		}

		// Same as WriteSpatialReferenceProperty() but inserts a new line and indents
		internal void WriteSpatialReferencePropertyIndented(string name, SpatialReference spatialReference)
		{
			WriteIndentedLine();
			WriteSpatialReferenceProperty(name, spatialReference);
		}

		// Appends a SpatialReference.  If the spatial reference is null, then nothing happens
		internal void AppendSpatialReferenceProperty(string name, SpatialReference spatialReference)
		{
			if (objectCount < 1)
				throw new Exception("AppendSpatialReferenceProperty called outside of an object");

			if (spatialReference != null)
			{
				AddSeparatorIndented();
				WriteSpatialReferenceProperty(name, spatialReference);
			}
		}

		// Writes out an extent object.  If name is null then the value alone will be written,
		// if name is not null the name and the value will be written.
		internal void WriteExtentProperty(string name, EnvelopeN extent)
		{
			// Expects a non-null envelope. A null name writes a bare object, as WriteExtentArray
			// does for array elements. The four coordinates use the invariant-culture double
			// writers.
			if (objectCount < 1)
				throw new Exception("WriteExtentProperty called outside of an object");

			if (name != null)
				StartProperty(name);
			StartObject();
			WritePropertyIndented("xmin", extent.XMin);
			AppendPropertyIndented("ymin", extent.YMin);
			AppendPropertyIndented("xmax", extent.XMax);
			AppendPropertyIndented("ymax", extent.YMax);
			// Appended only when the envelope has a spatial reference, because of the null check
			// in AppendSpatialReferenceProperty.
			AppendSpatialReferenceProperty("spatialReference", extent.SpatialReference);
			EndObjectIndented();
		}

		// Appends a property whose value is an Extent.
		internal void AppendExtentProperty(string name, EnvelopeN extent)
		{
			if (objectCount < 1)
				throw new Exception("AppendExtentProperty called outside of an object");

			AddSeparatorIndented();
			WriteExtentProperty(name, extent);
		}

		// Appends a time extent object
		internal void AppendTimeExtentProperty(string name, TimeExtent timeExtent)
		{
			if (objectCount < 1)
				throw new Exception("AppendTimeInfoProperty called outside of an object");

			AddSeparatorIndented();
			WriteTimeExtentProperty(name, timeExtent);
		}


		// Writes out a Time Info object.  If name is null then the value alone will be written,
		// if name is not null the name and the value will be written.
		internal void WriteTimeExtentProperty(string name, TimeExtent timeExtent)
		{
			// The object holds the timeExtent array and, when the extent is not null, a
			// timeReference read through TimeValue. For a null extent the object holds only a null
			// timeExtent member.
			if (objectCount < 1)
				throw new Exception("WriteExtentProperty called outside of an object");

			if (name != null)
				StartProperty(name);

			StartObject();

			WriteTimeArrayProperty("timeExtent", timeExtent);

			if (timeExtent != null)
				AppendTimeReferenceProperty("timeReference", ((TimeValue)timeExtent).TimeReference);

			EndObjectIndented();
		}

		// Appends the time reference  describing how dimension values are recorded by the server
		internal void AppendTimeReferenceProperty(string name, TimeReference timeRef)
		{
			// Writes the comma with no newline, and WriteTimeReferenceProperty then writes the
			// name on the same line.
			AddSeparator();
			WriteTimeReferenceProperty(name, timeRef);
		}


		// Writes out the time reference  describing how dimension values are recorded by the server
		internal void WriteTimeReferenceProperty(string name, TimeReference timeRef)
		{
			// A null reference writes a null member. Otherwise the object holds the time zone
			// identifier and the daylight-saving flag.
			if (timeRef == null)
			{
				WriteNullProperty(name);
				return;
			}

			StartProperty(name);

			StartObject();

			WritePropertyIndented("timeZone", timeRef.TimeZoneNameID);

			AppendPropertyIndented("respectsDaylightSaving", timeRef.RespectsDaylightSavingTime);

			EndObjectIndented();
		}



		// Writes out a TileCacheProperty object.  If name is null then the value alone will be written,
		// if name is not null the name and the value will be written.
		internal void WriteTileCacheInfoProperty(string name, TileCacheInfo tileCacheInfo, TileImageInfo tileImageInfo)
		{
			// Writes rows, cols, dpi, format and compressionQuality, then an origin object, the
			// cache's own spatial reference and a lods array. The first LOD uses WriteLOD and the
			// rest use AppendLOD, so commas appear only between entries.
			if (objectCount < 1)
				throw new Exception("WriteExtentProperty called outside of an object");


			// The origin is cast to PointN, so any other Point subtype makes the cast throw
			// InvalidCastException.
			PointN origin = (PointN)tileCacheInfo.TileOrigin;
			StartProperty(name);
			StartObject();
			WritePropertyIndented("rows", tileCacheInfo.TileRows);
			AppendPropertyIndented("cols", tileCacheInfo.TileCols);
			AppendPropertyIndented("dpi", tileCacheInfo.DPI);
			AppendPropertyIndented("format", tileImageInfo.CacheTileFormat);
			AppendPropertyIndented("compressionQuality", tileImageInfo.CompressionQuality);
			StartAppendPropertyIndented("origin");
			StartObject();
			WritePropertyIndented("x", origin.X);
			AppendPropertyIndented("y", origin.Y);
			AppendSpatialReferenceProperty("spatialReference", origin.SpatialReference);
			EndObjectIndented();
			AppendSpatialReferenceProperty("spatialReference", tileCacheInfo.SpatialReference);
			StartAppendPropertyIndented("lods");
			StartArrayIndented();

			LODInfo[] lodInfos = tileCacheInfo.LODInfos;
			for (int i = 0; i < lodInfos.Length; i++)
			{
				if (i == 0)
					WriteLOD(lodInfos[i]);
				else
					AppendLOD(lodInfos[i]);
			}
			EndArrayIndented();
			EndObjectIndented();
		}

		// Appends a TileCacheProperty object.
		internal void AppendTileCacheInfoProperty(string name, TileCacheInfo tileCacheInfo, TileImageInfo tileImageInfo)
		{
			if (objectCount < 1)
				throw new Exception("AppendTileCacheInfoProperty called outside of an object");

			AddSeparatorIndented();
			WriteTileCacheInfoProperty(name, tileCacheInfo, tileImageInfo);
		}

		/// <summary>
		/// Each level is a compact object on one line: level, resolution and scale.
		/// </summary>
		private void WriteLOD(LODInfo lodInfo)
		{
			StartObject();
			WriteProperty("level", lodInfo.LevelID);
			AppendProperty("resolution", lodInfo.Resolution);
			AppendProperty("scale", lodInfo.Scale);
			EndObject();
		}

		private void AppendLOD(LODInfo lodInfo)
		{
			AddSeparatorIndented();
			WriteLOD(lodInfo);
		}

		public void WriteFieldsProperty(string name, Fields fields)
		{
			WriteFieldsProperty(name, fields, false, false, false, false);
		}

		/// <summary>
		/// A null Fields or a null FieldArray gives []. Each field writes its name, its type as the
		/// esriFieldType enum name, and its alias, falling back to the name when the alias is
		/// empty. The flags add required, length, editable and domain. Each field closes with
		/// EndObject, so its brace stays on the line of its last member.
		/// </summary>
		public void WriteFieldsProperty(string name, Fields fields, bool includeRequiredProperty, bool showLength, bool showEditable, bool showDomain)
		{
			StartProperty(name);
			if (fields != null && fields.FieldArray != null)
			{
				StartArrayIndented();
				for (int i = 0; i < fields.FieldArray.Length; i++)
				{
					Field f = fields.FieldArray[i];
					if (i > 0)
						AddSeparatorIndented();

					StartObject();
					WritePropertyIndented("name", f.Name);
					AppendPropertyIndented("type", Enum.GetName(typeof(esriFieldType), f.Type));
					AppendPropertyIndented("alias", !string.IsNullOrEmpty(f.AliasName) ? f.AliasName : f.Name);
					if (includeRequiredProperty)
						AppendPropertyIndented("required", f.Required);
					if (showLength)
					{
						// Only string, date, XML, global ID and GUID fields get a length member;
						// other types leave it out even when showLength is true.
						if (f.Type == esriFieldType.esriFieldTypeString ||
							f.Type == esriFieldType.esriFieldTypeDate ||
							f.Type == esriFieldType.esriFieldTypeXML ||
							f.Type == esriFieldType.esriFieldTypeGlobalID ||
							f.Type == esriFieldType.esriFieldTypeGUID)
						{
							AppendPropertyIndented("length", f.Length);
						}
					}
					if (showEditable)
						AppendPropertyIndented("editable", f.Editable);

					// The domain value comes from WriteDomain, which starts the domain object on
					// its own line.
					if (showDomain && f.Domain != null)
					{
						StartAppendPropertyIndented("domain");
						WriteDomain(f.Domain);
					}
					EndObject();
				}
				EndArrayIndented();
			}
			else
			{
				StartArray();
				EndArray();
			}
		}

		/// <summary>
		/// Writes the same members as one element of WriteFieldsProperty, except for the domain. A
		/// null field gives a null member instead.
		/// </summary>
		public void WriteFieldProperty(string name, Field f, bool includeRequiredProperty, bool showLength, bool showEditable)
		{
			if (f != null)
			{
				StartProperty(name);
				StartObject();
				WritePropertyIndented("name", f.Name);
				AppendPropertyIndented("type", Enum.GetName(typeof(esriFieldType), f.Type));
				AppendPropertyIndented("alias", !string.IsNullOrEmpty(f.AliasName) ? f.AliasName : f.Name);
				if (includeRequiredProperty)
					AppendPropertyIndented("required", f.Required);
				if (showLength)
				{
					if (f.Type == esriFieldType.esriFieldTypeString ||
						f.Type == esriFieldType.esriFieldTypeDate ||
						f.Type == esriFieldType.esriFieldTypeXML ||
						f.Type == esriFieldType.esriFieldTypeGlobalID ||
						f.Type == esriFieldType.esriFieldTypeGUID)
					{
						AppendPropertyIndented("length", f.Length);
					}
				}
				if (showEditable)
					AppendPropertyIndented("editable", f.Editable);
				EndObject();
			}
			else
				WriteNullProperty(name);
		}

		/// <summary>
		/// A null array gives []. Each relationship is an object holding its id, name and
		/// relatedTableId.
		/// </summary>
		public void WriteRelationshipsProperty(string name, RelateInfo[] relationships)
		{
			StartProperty(name);
			if (relationships != null)
			{
				StartArrayIndented();
				for (int i = 0; i < relationships.Length; i++)
				{
					RelateInfo r = relationships[i];
					if (i > 0)
						AddSeparatorIndented();
					StartObject();
					WritePropertyIndented("id", r.RelationshipID);
					AppendPropertyIndented("name", r.Name);
					AppendPropertyIndented("relatedTableId", r.RelatedTableID);
					EndObject();
				}
				EndArrayIndented();
			}
			else
			{
				StartArray();
				EndArray();
			}
		}


		public void AppendFieldProperty(string name, Field f, bool showRequired, bool showLength, bool showEditable)
		{
			AddSeparatorIndented();
			WriteFieldProperty(name, f, showRequired, showLength, showEditable);
		}

		/// <summary>
		/// Leaves out the length, editable and domain members and keeps only the optional required
		/// flag.
		/// </summary>
		public void AppendFieldsProperty(string name, Fields fields, bool showRequired)
		{
			AddSeparatorIndented();
			WriteFieldsProperty(name, fields, showRequired, false, false, false);
		}

		public void AppendFieldsProperty(string name, Fields fields, bool showRequired, bool showLength, bool showEditable, bool showDomain)
		{
			AddSeparatorIndented();
			WriteFieldsProperty(name, fields, showRequired, showLength, showEditable, showDomain);
		}



		public void AppendFieldsProperty(string name, Fields fields)
		{
			AddSeparatorIndented();
			WriteFieldsProperty(name, fields);
		}

		public void AppendRelationshipsProperty(string name, RelateInfo[] relationships)
		{
			AddSeparatorIndented();
			WriteRelationshipsProperty(name, relationships);
		}

		public void WriteMapLayerInfoProperty(string name, MapLayerInfo mapLayerInfo)
		{
			StartProperty(name);
			WriteMapLayerInfo(mapLayerInfo);
		}

		/// <summary>
		/// A null info writes a bare null value, which suits both member values and array elements.
		/// Otherwise the object holds only the id and name.
		/// </summary>
		private void WriteMapLayerInfo(MapLayerInfo mapLayerInfo)
		{
			if (mapLayerInfo == null)
			{
				writer.Write(@"null");
				return;
			}

			StartObject();
			WriteProperty("id", mapLayerInfo.LayerID);
			AppendProperty("name", mapLayerInfo.Name);
			EndObject();
		}

		public void AppendMapLayerInfoProperty(string name, MapLayerInfo mapLayerInfo)
		{
			AddSeparatorIndented();
			WriteMapLayerInfoProperty(name, mapLayerInfo);
		}

		/// <summary>
		/// Expects a non-null list. An empty list gives a compact [], and otherwise each info goes
		/// on its own line.
		/// </summary>
		internal void WriteMapLayerInfoArrayProperty(string name, List<MapLayerInfo> list)
		{
			StartProperty(name);

			if (list.Count > 0)
			{
				StartArrayIndented();

				for (int i = 0; i < list.Count; i++)
				{
					if (i != 0)
						AddSeparatorIndented();

					WriteMapLayerInfo(list[i]);
				}
				EndArrayIndented();
			}
			else
			{
				StartArray();
				EndArray();
			}
		}



		/// <summary>
		/// The default value goes through AppendGPValueProperty. The choices are copied into a new
		/// list, so a null ChoiceList still gives [], and asStrings true keeps a numeric-looking
		/// choice such as "10" quoted.
		/// </summary>
		private void WriteGPParameterInfo(GPParameterInfo info)
		{
			StartObjectIndented();
			WritePropertyIndented("name", info.Name);
			AppendPropertyIndented("dataType", info.DataType);
			AppendPropertyIndented("displayName", info.DisplayName);
			AppendPropertyIndented("direction", Enum.GetName(typeof(esriGPParameterDirection), info.Direction));
			AppendGPValueProperty("defaultValue", info.Value);
			AppendPropertyIndented("parameterType", Enum.GetName(typeof(esriGPParameterType), info.ParamType));
			AppendPropertyIndented("category", info.Category);
			List<string> choices = new List<string>();
			if (info.ChoiceList != null)
				choices.AddRange(info.ChoiceList);
			AppendArrayProperty<string>("choiceList", choices, true);
			EndObjectIndented();
		}

		internal void AppendMapLayerInfoArrayProperty(string name, List<MapLayerInfo> list)
		{
			AddSeparatorIndented();
			WriteMapLayerInfoArrayProperty(name, list);
		}

		/// <summary>
		/// Each parameter opens with StartObjectIndented, which starts its own line, so only a bare
		/// comma is needed between parameters. Null or empty input gives [].
		/// </summary>
		internal void WriteGPParameters(string name, GPParameterInfo[] parameters)
		{
			StartProperty(name);
			if (parameters != null && parameters.Length > 0)
			{
				StartArray();
				for (int i = 0; i < parameters.Length; i++)
				{
					if (i != 0)
						AddSeparator();

					WriteGPParameterInfo(parameters[i]);
				}
				EndArrayIndented();
			}
			else
			{
				StartArray();
				EndArray();
			}
		}

		internal void AppendGPParameters(string name, GPParameterInfo[] parameters)
		{
			AddSeparatorIndented();
			WriteGPParameters(name, parameters);
		}

		/// <summary>
		/// Dispatches on the concrete GPValue type, and each branch writes the name itself. Simple
		/// wrappers go through the typed overloads, so a GPDate becomes a millisecond number and a
		/// GPString is escaped. Units, files, rasters and record sets become objects, a multi-value
		/// becomes an array, and an unrecognised type becomes "".
		/// </summary>
		public void WriteGPValueProperty(string name, GPValue gpValue)
		{
			if (gpValue == null)
			{
				WriteNullProperty(name);
				return;
			}

			if (gpValue is GPString)
				WritePropertyIndented(name, ((GPString)gpValue).Value);
			else if (gpValue is GPBoolean)
				WritePropertyIndented(name, ((GPBoolean)gpValue).Value);
			else if (gpValue is GPDouble)
				WritePropertyIndented(name, ((GPDouble)gpValue).Value);
			else if (gpValue is GPLong)
				WritePropertyIndented(name, ((GPLong)gpValue).Value);
			else if (gpValue is GPDate)
				WritePropertyIndented(name, ((GPDate)gpValue).Value);
			else if (gpValue is GPLinearUnit)
			{
				GPLinearUnit unitValue = (GPLinearUnit)gpValue;
				StartPropertyIndented(name);
				StartObject();
				WritePropertyIndented("distance", unitValue.Value);
				AppendPropertyIndented("units", Enum.GetName(typeof(esriUnits), unitValue.Units));
				EndObjectIndented();
			}
			else if (gpValue is GPDataFile)
			{
				// A data file with a URL becomes {"url": ...}. Embedded bytes whose DataType is
				// "JSON" are decoded as UTF-8 and copied in as raw JSON. Anything else, including
				// missing Data, becomes an object with a null url.
				StartPropertyIndented(name);
				GPDataFile fileValue = (GPDataFile)gpValue;
				if (fileValue.Data != null)
				{
					if (!String.IsNullOrEmpty(fileValue.Data.URL))
					{
						StartObject();
						WriteProperty("url", fileValue.Data.URL);
						EndObject();
					}
					else if (fileValue.Data.TransportType == esriGDSTransportType.esriGDSTransportTypeEmbedded && fileValue.DataType == "JSON")
						WriteRawJson(Encoding.UTF8.GetString(fileValue.Data.EmbeddedData));
					else
					{
						StartObject();
						WriteNullPropertyIndented("url");
						EndObjectIndented();
					}
				}
				else
				{
					StartObject();
					WriteNullPropertyIndented("url");
					EndObjectIndented();
				}
			}
			else if (gpValue is GPRasterData)
			{
				// A missing raster URL is written as an empty string rather than null, and format
				// is always included.
				GPRasterData gpdValue = (GPRasterData)gpValue;
				StartPropertyIndented(name);
				StartObject();
				if (gpdValue.Data != null && !String.IsNullOrEmpty(gpdValue.Data.URL))
					WritePropertyIndented("url", ((GPRasterData)gpValue).Data.URL);
				else
					WritePropertyIndented("url", "");
				AppendPropertyIndented("format", ((GPRasterData)gpdValue).Format);
				EndObjectIndented();
			}
			else if (gpValue is GPRasterDataLayer)
			{
				GPRasterDataLayer gpdValue = (GPRasterDataLayer)gpValue;
				StartPropertyIndented(name);
				StartObject();
				if (gpdValue.Data != null && !String.IsNullOrEmpty(gpdValue.Data.URL))
					WritePropertyIndented("url", ((GPRasterDataLayer)gpValue).Data.URL);
				else
					WritePropertyIndented("url", "");
				AppendPropertyIndented("format", gpdValue.Format);
				EndObjectIndented();
			}			
			else if (gpValue is GPFeatureRecordSetLayer)
			{
				// GPFeatureRecordSetLayer is tested before GPRecordSet. Both produce an object
				// filled by WriteGPRecordSetProperties.
				StartPropertyIndented(name);
				StartObject();
				WriteGPRecordSetProperties(((GPFeatureRecordSetLayer)gpValue).RecordSet);
				EndObjectIndented();
			}
			else if (gpValue is GPRecordSet)
			{
				StartPropertyIndented(name);
				StartObject();
				WriteGPRecordSetProperties(((GPRecordSet)gpValue).RecordSet);
				EndObjectIndented();
			}
			else if (gpValue is GPMultiValue)
			{
				// The name is followed directly by the array that WriteGPMultiValue writes.
				StartPropertyIndented(name);
				WriteGPMultiValue((GPMultiValue)gpValue);
			}
			else
				WritePropertyIndented(name, "");
		}

		/// <summary>
		/// Writes a comma with no newline. Most branches of WriteGPValueProperty add their own line
		/// break, but the null branch does not, so a null value stays on the comma's line.
		/// </summary>
		public void AppendGPValueProperty(string name, GPValue gpValue)
		{
			AddSeparator();
			WriteGPValueProperty(name, gpValue);
		}

		/// <summary>
		/// The array-element form writes no names. Commas between elements are left to the caller,
		/// as in WriteGPMultiValue, and the object branches start on their own line.
		/// </summary>
		public void WriteArrayValue(GPValue gpValue)
		{
			if (gpValue == null)
			{
				WriteNullArrayValue();
				return;
			}

			if (gpValue is GPString)
				WriteArrayValue(((GPString)gpValue).Value);
			else if (gpValue is GPBoolean)
				WriteArrayValue(((GPBoolean)gpValue).Value);
			else if (gpValue is GPDouble)
				WriteArrayValue(((GPDouble)gpValue).Value);
			else if (gpValue is GPLong)
				WriteArrayValue(((GPLong)gpValue).Value);
			else if (gpValue is GPDate)
				WriteArrayValue(((GPDate)gpValue).Value);
			else if (gpValue is GPLinearUnit)
			{
				GPLinearUnit unitValue = (GPLinearUnit)gpValue;
				// Array elements use StartObjectIndented, which writes no leading separator.
				// Callers write the separator between elements.
				StartObjectIndented();
				WritePropertyIndented("distance", unitValue.Value);
				AppendPropertyIndented("units", Enum.GetName(typeof(esriUnits), unitValue.Units));
				EndObjectIndented();
			}
			else if (gpValue is GPDataFile)
			{
				// The precedence is the same as in the property form: URL first, then embedded
				// JSON, then an object with an empty url.
				GPDataFile file = (GPDataFile)gpValue;
				if (file.Data != null)
				{
					if (!string.IsNullOrEmpty(file.Data.URL))
					{
						StartObjectIndented();
						WriteProperty("url", file.Data.URL);
						EndObject();
					}
					else if (file.Data.TransportType == esriGDSTransportType.esriGDSTransportTypeEmbedded && file.DataType == "JSON")
						WriteRawJson(Encoding.UTF8.GetString(file.Data.EmbeddedData));
					else
					{
						StartObjectIndented();
						WriteProperty("url", "");
						EndObject();
					}
					return;
				}
			}
			else if (gpValue is GPRasterData)
			{
				GPRasterData rasterValue = (GPRasterData)gpValue;
				StartObjectIndented();
				if (rasterValue.Data != null && !string.IsNullOrEmpty(rasterValue.Data.URL))
					WritePropertyIndented("url", ((GPRasterData)gpValue).Data.URL);
				else
					WritePropertyIndented("url", @"");
				AppendPropertyIndented("format", ((GPRasterData)gpValue).Format);
				EndObjectIndented();
			}
			else if (gpValue is GPRasterDataLayer)
			{
				GPRasterDataLayer rasterValue = (GPRasterDataLayer)gpValue;
				StartObjectIndented();
				if (rasterValue.Data != null && !string.IsNullOrEmpty(rasterValue.Data.URL))
					WritePropertyIndented("url", ((GPRasterDataLayer)gpValue).Data.URL);
				else
					WritePropertyIndented("url", @"");
				AppendPropertyIndented("format", ((GPRasterDataLayer)gpValue).Format);
				EndObjectIndented();
			}
			else if (gpValue is GPFeatureRecordSetLayer)
			{
				StartObjectIndented();
				WriteGPRecordSetProperties(((GPFeatureRecordSetLayer)gpValue).RecordSet);
				EndObjectIndented();
			}
			else if (gpValue is GPRecordSet)
			{
				StartObjectIndented();
				WriteGPRecordSetProperties(((GPRecordSet)gpValue).RecordSet);
				EndObjectIndented();
			}
			else
				WriteArrayValue("");
		}

		/// <summary>
		/// Writes members straight into the caller's open object and writes nothing when the record
		/// set, its Fields or its FieldArray is null. Only the first geometry field is used,
		/// because the loop stops at it. That field contributes geometryType and its spatial
		/// reference.
		/// </summary>
		private void WriteGPRecordSetProperties(RecordSet rs)
		{
			if (rs != null)
			{
				if (rs.Fields != null && rs.Fields.FieldArray != null)
				{
					// In pretty mode the DEPRECATED block is written first. That is why
					// geometryType below is appended in pretty mode but written without a comma in
					// compact mode.
					if (pretty)
						//NOTE: DEPRECATED API
						WriteDeprecatedProperty("Fields", RestUtils.GetString("Rest_DeprecatedFields"));

					bool containsShape = false;
					foreach (Field f in rs.Fields.FieldArray)
					{
						if (f.Type == esriFieldType.esriFieldTypeGeometry)
						{
							if (pretty)
								//NOTE: DEPRECATED API
								AppendPropertyIndented("geometryType", Enum.GetName(typeof(esriGeometryType), f.GeometryDef.GeometryType));
							else
								//NOTE: DEPRECATED API
								WritePropertyIndented("geometryType", Enum.GetName(typeof(esriGeometryType), f.GeometryDef.GeometryType));
							AppendSpatialReferenceProperty("spatialReference", f.GeometryDef.SpatialReference);
							containsShape = true;
							break;
						}
					}

					// Fields needs a leading comma only when something precedes it, either
					// geometry members or the pretty-mode DEPRECATED block. Example: compact
					// output with no geometry field writes "Fields" first with no comma. The
					// lowercase fields array that follows repeats the same list and always has a
					// member before it.
					if (containsShape || pretty)
						AppendFieldsProperty("Fields", rs.Fields);
					else
						WriteFieldsProperty("Fields", rs.Fields);

					AppendFieldsProperty("fields", rs.Fields);
				}
			}
		}

		/// <summary>
		/// A null multi-value or null Values gives an empty indented array. The separators are bare
		/// commas, because the object branches of WriteArrayValue(GPValue) start their own lines.
		/// </summary>
		private void WriteGPMultiValue(GPMultiValue mv)
		{
			StartArrayIndented();
			if (mv != null && mv.Values != null)
			{
				bool flag = false;
				foreach (GPValue val in mv.Values)
				{
					if (flag)
						AddSeparator();
					else
						flag = true;

					WriteArrayValue(val);
				}
			}
			EndArrayIndented();
		}

		public void AppendFieldAliasesProperty(string name, Field[] fields, List<int> indices)
		{
			AddSeparatorIndented();
			WriteFieldAliasesProperties(name, fields, indices);
		}

		/// <summary>
		/// The indices pick positions in fields, and each member maps a field name to its alias, or
		/// to the name when the alias is empty. A null fields array gives an empty object. The
		/// indices must be non-null and in range.
		/// </summary>
		private void WriteFieldAliasesProperties(string name, Field[] fields, List<int> indices)
		{
			StartProperty(name);
			StartObject();

			if (fields != null)
			{
				for (int i = 0; i < indices.Count; i++)
				{
					if (i > 0)
						AddSeparator();
					Field f = fields[indices[i]];
					WritePropertyIndented(f.Name, !string.IsNullOrEmpty(f.AliasName) ? f.AliasName : f.Name);
				}
			}
			EndObjectIndented();
		}

		/// <summary>
		/// One RecordSet keeps the shared field definitions while only its Records is swapped for
		/// each group, so every group uses the same schema. When the geometry index is 0 or more,
		/// geometryType and spatialReference are written once up front, which is why
		/// relatedRecordGroups then needs a comma.
		/// </summary>
		public void WriteQueryRelatedRecordsResult(RelatedRecordSet relatedRecordSet, int geometryFieldIndex)
		{
			RelatedRecordGroup[] relRecGroup = relatedRecordSet.RelatedRecordGroups;
			RecordSet rs = new RecordSet();
			rs.Fields = relatedRecordSet.RelatedRecordFields;

			if (geometryFieldIndex > -1)
			{
				Field[] fields = rs.Fields.FieldArray;
				WritePropertyIndented("geometryType", Enum.GetName(typeof(esriGeometryType), fields[geometryFieldIndex].GeometryDef.GeometryType));
				AppendSpatialReferenceProperty("spatialReference", fields[geometryFieldIndex].GeometryDef.SpatialReference);
			}

			if (geometryFieldIndex > -1)
				StartAppendPropertyIndented("relatedRecordGroups");
			else
				StartPropertyIndented("relatedRecordGroups");
			StartArray();

			for (int i = 0; i < relRecGroup.Length; i++)
			{
				rs.Records = relRecGroup[i].Records;
				if (i > 0)
					AddSeparator();
				WriteRelatedRecords(relRecGroup[i].SourceRowID, rs, geometryFieldIndex);
			}
			EndArrayIndented();
		}

		/// <summary>
		/// Writes the source objectId and then the relatedRecords array. WriteRecords is called
		/// with preferFieldAlias false, so the attribute keys are field names rather than aliases.
		/// </summary>
		public void WriteRelatedRecords(int objectID, RecordSet recordSet, int geometryFieldIndex)
		{
			Record[] records = recordSet.Records;

			StartObjectIndented();
			WritePropertyIndented("objectId", objectID);
			StartAppendPropertyIndented("relatedRecords");
			StartArray();
			WriteRecords(recordSet, geometryFieldIndex, false);
			EndArrayIndented();
			EndObjectIndented();
		}

		/// <summary>
		/// objectIdFieldName is written with no comma, so these members must be the first in the
		/// enclosing object. Each id is a bare integer on its own line.
		/// </summary>
		public void WriteIdsResult(int[] ids, string idFieldName)
		{
			WritePropertyIndented("objectIdFieldName", idFieldName);
			StartAppendPropertyIndented("objectIds");
			StartArrayIndented();
			for (int i = 0; i < ids.Length; i++)
			{
				if (i > 0)
					AddSeparatorIndented();
				writer.Write(ids[i]);
			}
			EndArrayIndented();
		}

		/// <summary>
		/// A record with null Values becomes a bare null element. The attributes come only from the
		/// positions in attributeIndices, each written with its field's type. Geometry, when the
		/// index is 0 or more, goes through WriteGeometry with a leading separator.
		/// </summary>
		internal void WriteRecord(Record record, Field[] fields, List<int> attributeIndices, int geometryFieldIndex)
		{
			object[] objects = record.Values;
			if (objects == null)
			{
				writer.Write(@"null");
				return;
			}

			StartObjectIndented();
			StartPropertyIndented("attributes");
			StartObject();

			for (int i = 0; i < attributeIndices.Count; i++)
			{
				if (i > 0)
					AddSeparator();
				int index = attributeIndices[i];
				WritePropertyIndented(fields[index].Name, objects[index], fields[index].Type);
			}
			EndObjectIndented();

			// Write geometry for results set
			if (geometryFieldIndex > -1)
				WriteGeometry("geometry", objects[geometryFieldIndex], true, false);

			EndObjectIndented();
		}

		/// <summary>
		/// Writes displayFieldName, fieldAliases, then geometryType and spatialReference when the
		/// geometry index is 0 or more, and then features. fields stays null when recordSet or its
		/// Fields is null, so a geometry index of 0 or more requires both.
		/// </summary>
		public void WriteQueryResult(RecordSet recordSet, string displayField, int geometryFieldIndex, List<int> attributeIndices)
		{
			WritePropertyIndented("displayFieldName", displayField);

			Record[] records = recordSet != null ? recordSet.Records : null;
			Field[] fields = null;
			if (recordSet != null && recordSet.Fields != null)
				fields = recordSet.Fields.FieldArray;

			AppendFieldAliasesProperty("fieldAliases", fields, attributeIndices);

			if (geometryFieldIndex > -1)
			{
				AppendPropertyIndented("geometryType", Enum.GetName(typeof(esriGeometryType), fields[geometryFieldIndex].GeometryDef.GeometryType));
				AppendSpatialReferenceProperty("spatialReference", fields[geometryFieldIndex].GeometryDef.SpatialReference);
			}

			StartAppendPropertyIndented("features");

			// With no records the features member is a compact empty array.
			if (recordSet != null && recordSet.Records != null)
			{
				StartArray();
				for (int i = 0; i < records.Length; i++)
				{
					if (i > 0)
						AddSeparator();
					WriteRecord(records[i], fields, attributeIndices, geometryFieldIndex);
				}
				EndArrayIndented();
			}
			else
			{
				StartArray();
				EndArray();
			}
		}

		//Write a geometry
		internal void WriteGeometry(string name, object geometry, bool prefixSeparator, bool writeType)
		{
			WriteGeometry(name, geometry, prefixSeparator, writeType, false);
		}

		/// <summary>
		/// A null geometry writes an optional separator and a null member. Otherwise a newline
		/// comes first, and for each supported type an optional separator, an optional geometryType
		/// member with its own comma, and then the geometry. Example: a point with prefixSeparator
		/// and writeType gives a comma, "geometryType" : "esriGeometryPoint", a comma, then
		/// "geometry" : {...}, each after a line break.
		/// </summary>
		internal void WriteGeometry(string name, object geometry, bool prefixSeparator, bool writeType, bool writeSpatialReference)
		{
			if (geometry == null)
			{
				if (prefixSeparator)
					AddSeparatorIndented();
				WriteNullProperty(name);
				return;
			}

			// Only Point, Polyline, Polygon, Multipoint and Envelope are written. Any other geometry
			// type leaves only this newline.
			WriteIndentedLine();

			if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.PointN)
			{
				if (prefixSeparator)
					AddSeparatorIndented();
				if (writeType)
				{
					WriteProperty("geometryType", "esriGeometryPoint");
					AddSeparatorIndented();
				}
				WritePointProperty(name, (ESRI.ArcGIS.ADF.ArcGISServer.PointN)geometry, writeSpatialReference);
				return;
			}
			if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.PolylineN)
			{
				if (prefixSeparator)
					AddSeparatorIndented();
				if (writeType)
				{
					WriteProperty("geometryType", "esriGeometryPolyline");
					AddSeparatorIndented();
				}
				WritePolylineProperty(name, (ESRI.ArcGIS.ADF.ArcGISServer.PolylineN)geometry, writeSpatialReference);
				return;
			}
			if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.PolygonN)
			{
				if (prefixSeparator)
					AddSeparatorIndented();
				if (writeType)
				{
					WriteProperty("geometryType", "esriGeometryPolygon");
					AddSeparatorIndented();
				}
				WritePolygonProperty(name, (ESRI.ArcGIS.ADF.ArcGISServer.PolygonN)geometry, writeSpatialReference);
				return;
			}
			if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.MultipointN)
			{
				if (prefixSeparator)
					AddSeparatorIndented();
				if (writeType)
				{
					WriteProperty("geometryType", "esriGeometryMultipoint");
					AddSeparatorIndented();
				}
				WriteMultipointProperty(name, (ESRI.ArcGIS.ADF.ArcGISServer.MultipointN)geometry, writeSpatialReference);
			}
			if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.EnvelopeN)
			{
				if (prefixSeparator)
					AddSeparatorIndented();
				if (writeType)
				{
					WriteProperty("geometryType", "esriGeometryEnvelope");
					AddSeparatorIndented();
				}
				WriteExtentProperty(name, (ESRI.ArcGIS.ADF.ArcGISServer.EnvelopeN)geometry);
			}
		}

		public void WritePointProperty(string name, PointN point)
		{
			// Includes the spatial reference when the point has one.
			WritePointProperty(name, point, true);
		}

		/// <summary>
		/// A null name writes a bare object for array elements. The object opens on a new line
		/// after the name, with x and y on separate lines. spatialReference comes after them, only
		/// when the point has one and writeSpatialReference is true.
		/// </summary>
		public void WritePointProperty(string name, PointN point, bool writeSpatialReference)
		{
			if (name != null)
				StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("x", point.X);
			AddSeparator();
			WritePropertyIndented("y", point.Y);
			if (point.SpatialReference != null)
			{
				if (writeSpatialReference)
				{
					AddSeparatorIndented();
					WriteSpatialReferenceProperty("spatialReference", point.SpatialReference);
				}
			}
			EndObjectIndented();
		}


		public void WritePointPropertyIndented(string name, PointN point)
		{
			WritePointProperty(name, point, true);
		}

		public void WritePointPropertyIndented(string name, PointN point, bool writeSpatialReference)
		{
			WriteIndentedLine();
			WritePointProperty(name, point, writeSpatialReference);
		}

		public void WritePolylineProperty(string name, PolylineN polyline)
		{
			WritePolylineProperty(name, polyline, true);
		}

		/// <summary>
		/// Unlike points, the spatial reference comes before the coordinates. Each path is an array
		/// of [x, y] pairs from WritePointArray. Example: one path with points (1, 2) and (3, 4)
		/// gives "paths" : [ [ [1, 2], [3, 4] ] ] over indented lines.
		/// </summary>
		public void WritePolylineProperty(string name, PolylineN polyline, bool writeSpatialReference)
		{
			if (name != null)
				StartProperty(name);
			StartObjectIndented();
			if (polyline.SpatialReference != null)
			{
				if (writeSpatialReference)
				{
					// The spatial reference is followed by a bare comma, because
					// StartPropertyIndented for paths supplies the newline.
					WriteSpatialReferencePropertyIndented("spatialReference", polyline.SpatialReference);
					AddSeparator();
				}
			}
			StartPropertyIndented("paths");
			WriteIndentedLine();
			StartArrayIndented();

			// PathArray must not be null; an empty array gives an empty paths array.
			int numPaths = polyline.PathArray.Length;

			for (int i = 0; i < numPaths; ++i)
			{
				StartArrayIndented();
				WritePointArray(polyline.PathArray[i].PointArray);
				EndArrayIndented();
				if (i < numPaths - 1)
					AddSeparatorIndented();
			}

			EndArrayIndented();
			EndObjectIndented();
		}


		public void WritePolylinePropertyIndented(string name, PolylineN polyline)
		{
			WritePolylinePropertyIndented(name, polyline, true);
		}

		public void WritePolylinePropertyIndented(string name, PolylineN polyline, bool writeSpatialReference)
		{
			WriteIndentedLine();
			WritePolylineProperty(name, polyline, writeSpatialReference);
		}

		public void WritePolygonProperty(string name, PolygonN polygon)
		{
			WritePolygonProperty(name, polygon, true);
		}

		/// <summary>
		/// Uses the same layout as the polyline writer, with RingArray written under rings.
		/// </summary>
		public void WritePolygonProperty(string name, PolygonN polygon, bool writeSpatialReference)
		{
			if (name != null)
				StartProperty(name);
			StartObjectIndented();
			if (polygon.SpatialReference != null)
			{
				if (writeSpatialReference)
				{
					WriteSpatialReferencePropertyIndented("spatialReference", polygon.SpatialReference);
					AddSeparator();
				}
			}
			StartPropertyIndented("rings");
			WriteIndentedLine();
			StartArrayIndented();

			int numRings = polygon.RingArray.Length;

			for (int i = 0; i < numRings; ++i)
			{
				StartArrayIndented();
				WritePointArray(polygon.RingArray[i].PointArray);
				EndArrayIndented();
				if (i < numRings - 1)
					AddSeparatorIndented();
			}
			EndArrayIndented();
			EndObjectIndented();
		}

		public void WriteMultipointPropertyIndented(string name, MultipointN multipoint)
		{
			WriteMultipointPropertyIndented(name, multipoint, true);
		}

		public void WriteMultipointPropertyIndented(string name, MultipointN multipoint, bool writeSpatialReference)
		{
			WriteIndentedLine();
			WriteMultipointProperty(name, multipoint, writeSpatialReference);
		}

		public void WriteMultipointProperty(string name, MultipointN multipoint)
		{
			WriteMultipointProperty(name, multipoint, true);
		}

		/// <summary>
		/// A multipoint has one flat points array of [x, y] pairs, with the same spatial-reference
		/// rule as polylines.
		/// </summary>
		public void WriteMultipointProperty(string name, MultipointN multipoint, bool writeSpatialReference)
		{
			if (name != null)
				StartProperty(name);
			StartObjectIndented();
			if (multipoint.SpatialReference != null)
			{
				if (writeSpatialReference)
				{
					WriteSpatialReferencePropertyIndented("spatialReference", multipoint.SpatialReference);
					AddSeparator();
				}
			}
			StartPropertyIndented("points");
			WriteIndentedLine();
			StartArrayIndented();

			WritePointArray(multipoint.PointArray);

			EndArrayIndented();
			EndObjectIndented();
		}

		/// <summary>
		/// Every element is cast to PointN, so any other Point subtype throws. Coordinates use the
		/// invariant culture. Commas between pairs are followed by a new line, and the last pair
		/// gets none.
		/// </summary>
		private void WritePointArray(Point[] points)
		{
			if (points != null)
			{
				for (int i = 0; i < points.Length; i++)
				{
					ESRI.ArcGIS.ADF.ArcGISServer.PointN point = (ESRI.ArcGIS.ADF.ArcGISServer.PointN)points[i];
					StartArray();
					if (pretty)
						writer.Write(String.Format(CultureInfo.InvariantCulture, "{0}, {1}", point.X, point.Y));
					else
						writer.Write(String.Format(CultureInfo.InvariantCulture, "{0},{1}", point.X, point.Y));
					EndArray();
					if (i < points.Length - 1) AddSeparatorIndented();
				}
			}
		}

		public void WritePolygonPropertyIndented(string name, PolygonN polygon)
		{
			WritePolygonPropertyIndented(name, polygon, true);
		}

		public void WritePolygonPropertyIndented(string name, PolygonN polygon, bool writeSpatialReference)
		{
			WriteIndentedLine();
			WritePolygonProperty(name, polygon, writeSpatialReference);
		}

		/// <summary>
		/// Writes one candidate object per record, with the address, a location object, a score and
		/// the requested attributes. The positions of the location, score and address columns come
		/// from RestUtils.GetAddressCandidateFieldIndices.
		/// </summary>
		public void WriteAddressCandidates(RecordSet recordSet, List<int> returnFieldIndices)
		{
			int locationFieldIndex = -1;
			int scoreFieldIndex = -1;
			int addrFieldIndex = -1;
			Record[] records = recordSet.Records;
			Field[] fields = recordSet.Fields.FieldArray;

			// When that helper returns false, nothing is written, not even an empty candidates
			// member.
			if (RestUtils.GetAddressCandidateFieldIndices(recordSet, out locationFieldIndex, out scoreFieldIndex, out addrFieldIndex))
			{
				StartPropertyIndented("candidates");
				StartArray();
				bool first = true;
				foreach (Record rec in records)
				{
					if (!first)
						AddSeparator();

					StartObjectIndented();
					// The address column is cast to string, so its value must be a string or null;
					// null becomes a JSON null.
					WritePropertyIndented("address", (string)((object[])rec.Values)[addrFieldIndex]);

					StartAppendPropertyIndented("location");
					StartObjectIndented();
					// The as-cast turns a non-point location value into null, which leaves an
					// empty location object.
					PointN p = ((object[])rec.Values)[locationFieldIndex] as PointN;
					if (p != null)
					{
						WritePropertyIndented("x", p.X);
						AppendPropertyIndented("y", p.Y);
						AppendSpatialReferenceProperty("spatialReference", p.SpatialReference);
					}
					EndObjectIndented();

					AppendPropertyIndented("score", Convert.ToDouble(((object[])rec.Values)[scoreFieldIndex]));

					StartAppendPropertyIndented("attributes");
					StartObjectIndented();
					// returnFieldIndices must not be null. Each attribute goes through the object
					// overload, so numeric text comes out as numbers.
					if (returnFieldIndices.Count > 0)
					{
						bool firstAttr = true;
						foreach (int i in returnFieldIndices)
						{
							Field field = fields[i];
							if (firstAttr)
								WritePropertyIndented(field.Name, ((object[])rec.Values)[i]);
							else
								AppendPropertyIndented(field.Name, ((object[])rec.Values)[i]);
							firstAttr = false;
						}
					}
					EndObjectIndented();
					EndObjectIndented();
					first = false;
				}
				EndArrayIndented();
			}
		}

		/// <summary>
		/// Writes every non-point property into an address object, and then any PointN-valued
		/// property as a separate location member after it. When several properties hold points,
		/// the last one wins, because locationPropertyIndex is overwritten.
		/// </summary>
		internal void WriteReverseGeocodeResults(PropertySet propertySet)
		{
			if (propertySet != null && propertySet.PropertyArray != null)
			{
				PropertySetProperty[] props = propertySet.PropertyArray;

				PropertySetProperty propItem;
				int locationPropertyIndex = -1;
				StartPropertyIndented("address");
				StartObjectIndented();
				bool first = true;
				for (int i = 0; i < props.Length; i++)
				{
					propItem = props[i];
					if (propItem.Value is ESRI.ArcGIS.ADF.ArcGISServer.PointN)
						locationPropertyIndex = i;
					else
					{
						if (!first)
							AddSeparator();

						WritePropertyIndented(propItem.Key, propItem.Value);
						first = false;
					}
				}
				EndObjectIndented();

				if (locationPropertyIndex != -1)
				{
					AddSeparatorIndented();
					PointN location = (ESRI.ArcGIS.ADF.ArcGISServer.PointN)props[locationPropertyIndex].Value;

					WritePointProperty("location", location);
				}
			}
		}

		/// <summary>
		/// Wraps the pairs in their own object, each as {geometry1Index, geometry2Index} taken from
		/// leftIndex and rightIndex.
		/// </summary>
		internal void WriteRelationResults(RelationResult[] results)
		{
			StartObjectIndented();
			StartPropertyIndented("relations");
			StartArray();
			bool first = true;
			foreach (RelationResult result in results)
			{
				if (!first)
					AddSeparator();

				StartObjectIndented();
				WritePropertyIndented("geometry1Index", result.leftIndex);
				AppendPropertyIndented("geometry2Index", result.rightIndex);
				EndObjectIndented();

				first = false;
			}
			EndArrayIndented();
			EndObjectIndented();
		}

		/// <summary>
		/// Each result goes through as-cast to PointN, and the two-argument WritePointProperty
		/// includes its spatial reference. A result of any other type arrives as null, which
		/// WritePointProperty cannot read, so all results must be PointN.
		/// </summary>
		internal void WriteLabelPointsResults(Point[] results)
		{
			StartObjectIndented();
			StartPropertyIndented("labelPoints");
			StartArray();
			bool first = true;
			foreach (Point result in results)
			{
				if (!first)
					AddSeparator();

				WritePointProperty(null, result as PointN);

				first = false;
			}
			EndArrayIndented();
			EndObjectIndented();
		}

		/// <summary>
		/// Maps each of the three known placement subclasses to the name of its placement-type enum
		/// value. Anything else returns null, which the string property writer turns into a JSON
		/// null.
		/// </summary>
		internal string ToString(LabelPlacementDescription plDesc)
		{
			if (plDesc is PolygonLabelPlacementDescription)
			{
				var v = ((PolygonLabelPlacementDescription)plDesc).Type;
				return Enum.GetName(typeof(esriServerPolygonLabelPlacementType), v);
			}
			else if (plDesc is PointLabelPlacementDescription)
			{
				var v = ((PointLabelPlacementDescription)plDesc).Type;
				return Enum.GetName(typeof(esriServerPointLabelPlacementType), v);
			}
			else if (plDesc is LineLabelPlacementDescription)
			{
				var v = ((LineLabelPlacementDescription)plDesc).Type;
				return Enum.GetName(typeof(esriServerLineLabelPlacementType), v);
			}
			else
				return null;
		}

		/// <summary>
		/// With prefixSeparator set, the comma is written before the null check, so the null and
		/// non-null paths both emit it. Each label class becomes an object in the array.
		/// useCodedValues is false when it is not specified, and the scale limits appear only when
		/// specified. LabelClassDescriptions must not be null.
		/// </summary>
		internal void WriteLabelingDescription(string name, LabelingDescription labelDesc, bool prefixSeparator)
		{
			if (prefixSeparator)
				AddSeparatorIndented();
			if (labelDesc == null)
			{
				WriteNullProperty(name);
				return;
			}
			LabelClassDescription[] array = labelDesc.LabelClassDescriptions;
			StartPropertyIndented("labelingInfo");
			StartArrayIndented();
			bool first = true;
			foreach (LabelClassDescription item in array)
			{
				if (first)
					StartObjectIndented();
				else
				{
					StartAppendObjectIndented();
				}
				first = false;
				WritePropertyIndented("labelPlacement", ToString(item.LabelPlacementDescription));
				AppendPropertyIndented("labelExpression", item.LabelExpression);
				if (item.UseCodedValueSpecified)
					AppendPropertyIndented("useCodedValues", item.UseCodedValue);
				else
					AppendPropertyIndented("useCodedValues", false);
				WriteSymbol("symbol", item.Symbol, true);
				if (item.MinimumScaleSpecified)
					AppendPropertyIndented("minScale", item.MinimumScale);
				if (item.MaximumScaleSpecified)
					AppendPropertyIndented("maxScale", item.MaximumScale);

				EndObjectIndented();
			}
			EndArrayIndented();
		}

		/// <summary>
		/// Writes a drawingInfo object holding the renderer first, with no comma, then transparency
		/// when specified, then labelingInfo with a leading comma. It closes with EndObject, so the
		/// brace follows labelingInfo directly.
		/// </summary>
		internal void WriteLayerDrawingDescription(string name, FeatureLayerDrawingDescription drawDesc, bool prefixSeparator)
		{
			if (prefixSeparator)
				AddSeparatorIndented();

			if (drawDesc == null)
			{
				WriteNullProperty( name);
				return;
			}

			StartProperty("drawingInfo");
			StartObject();
			WriteRenderer("renderer", drawDesc.FeatureRenderer, false);
			if (drawDesc.TransparencySpecified)
				AppendPropertyIndented("transparency", drawDesc.Transparency);
			WriteLabelingDescription("labelingInfo", drawDesc.LabelingDescription, true);

			EndObject();
		}

		/// <summary>
		/// The separator is written before the null check, so every branch emits the same leading
		/// comma. Known renderer types go to their own writers, and any other type becomes an
		/// object with type "unsupportedType" and the .NET type name.
		/// </summary>
		internal void WriteRenderer(string name, FeatureRenderer renderer, bool prefixSeparator)
		{
			if (prefixSeparator)
				AddSeparatorIndented();
			if (renderer == null)
			{
				WriteNullProperty( name);
				return;
			}
			if (renderer is SimpleRenderer)
			{
				WriteSimpleRenderer(name, (SimpleRenderer)renderer);
				return;
			}
			if (renderer is ClassBreaksRenderer)
			{
				WriteClassBreaksRenderer(name, (ClassBreaksRenderer)renderer);
				return;
			}
			if (renderer is UniqueValueRenderer)
			{
				WriteUniqueValueRenderer(name, (UniqueValueRenderer)renderer);
				return;
			}
			StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("type", "unsupportedType");
			AppendPropertyIndented("typeName", renderer.GetType().ToString());
			EndObjectIndented();
		}

		/// <summary>
		/// Writes the three field names and the delimiter, the default symbol and label, then the
		/// value infos. The infos are appended, because members always precede them.
		/// </summary>
		private void WriteUniqueValueRenderer(string name, UniqueValueRenderer uniqueValueRenderer)
		{
			if (uniqueValueRenderer == null)
			{
				WriteNullProperty(name);
				return;
			}
			StartProperty(name);
			StartObjectIndented();

			WritePropertyIndented("type", "uniqueValue");
			AppendPropertyIndented("field1", uniqueValueRenderer.Field1);
			AppendPropertyIndented("field2", uniqueValueRenderer.Field2);
			AppendPropertyIndented("field3", uniqueValueRenderer.Field3);
			AppendPropertyIndented("fieldDelimiter", uniqueValueRenderer.FieldDelimiter);
			WriteSymbol("defaultSymbol", uniqueValueRenderer.DefaultSymbol, true);
			AppendPropertyIndented("defaultLabel", uniqueValueRenderer.DefaultLabel);
			WriteUniqueValueInfos("uniqueValueInfos", uniqueValueRenderer.UniqueValueInfos, false);
			EndObjectIndented();
		}

		/// <summary>
		/// Always opens with StartAppendPropertyIndented, because the renderer has already written
		/// members. Each info becomes a value, label, description and symbol object, and the second
		/// and later infos begin with a comma and a new line.
		/// </summary>
		private void WriteUniqueValueInfos(string name, UniqueValueInfo[] uniqueValueInfos, bool prefixSeparator)
		{
			if (prefixSeparator)
				AddSeparatorIndented();
			if (uniqueValueInfos == null)
			{
				WriteNullProperty(name);
				return;
			}
			StartAppendPropertyIndented(name);
			bool first = true;

			StartArray();
			foreach (UniqueValueInfo item in uniqueValueInfos)
			{
				if (first)
					StartObjectIndented();
				else
				{
					StartAppendObjectIndented();
				}
				first = false;
				WritePropertyIndented("value", item.Value);
				AppendPropertyIndented("label", item.Label);
				AppendPropertyIndented("description", item.Description);
				WriteSymbol("symbol", item.Symbol, true);
				EndObjectIndented();
			}
			EndArrayIndented();
		}

		/// <summary>
		/// Writes the field and minimum value, then the class breaks, which are appended after them
		/// in the same way as unique values.
		/// </summary>
		private void WriteClassBreaksRenderer(string name, ClassBreaksRenderer classBreaksRenderer)
		{
			if (classBreaksRenderer == null)
			{
				WriteNullProperty( name);
				return;
			}
			StartProperty(name);
			StartObjectIndented();

			WritePropertyIndented("type", "classBreaks");
			AppendPropertyIndented("field", classBreaksRenderer.Field);
			AppendPropertyIndented("minValue", classBreaksRenderer.MinimumValue);
			WriteClassBreakInfos("classBreakInfos", classBreaksRenderer.ClassBreakInfos, false);
			EndObjectIndented();
		}

		/// <summary>
		/// Each break holds the class maximum, label, description and symbol. A null array gives a
		/// null member.
		/// </summary>
		private void WriteClassBreakInfos(string name, ClassBreakInfo[] classBreakInfos, bool prefixSeparator)
		{
			if (prefixSeparator)
				AddSeparatorIndented();
			if (classBreakInfos == null)
			{
				WriteNullProperty(name);
				return;
			}
			StartAppendPropertyIndented(name);
			bool first = true;

			StartArray();
			foreach (ClassBreakInfo item in classBreakInfos)
			{
				if (first)
					StartObjectIndented();
				else
				{
					StartAppendObjectIndented();
				}
				first = false;
				WritePropertyIndented("classMaxValue", item.ClassMaximumValue);
				AppendPropertyIndented("label", item.Label);
				AppendPropertyIndented("description", item.Description);
				WriteSymbol("symbol", item.Symbol, true);
				EndObjectIndented();
			}
			EndArrayIndented();
		}

		/// <summary>
		/// The symbol comes right after type, with its own separator from WriteSymbol, followed by
		/// label and description.
		/// </summary>
		private void WriteSimpleRenderer(string name, SimpleRenderer simpleRenderer)
		{
			if (simpleRenderer == null)
			{
				WriteNullProperty(name);
				return;
			}
			StartProperty(name);
			StartObjectIndented();

			WritePropertyIndented("type", "simple");
			WriteSymbol("symbol", simpleRenderer.Symbol, true);
			AppendPropertyIndented("label", simpleRenderer.Label);
			AppendPropertyIndented("description", simpleRenderer.Description);
			EndObjectIndented();
		}

		/// <summary>
		/// The separator comes before the null check so that every branch writes one comma. Types
		/// are tested in a fixed order, and any type not listed becomes an object with type
		/// "unsupportedType" and the .NET type name.
		/// </summary>
		internal void WriteSymbol(string name, Symbol symbol, bool prefixSeparator)
		{
			if (prefixSeparator)
				AddSeparatorIndented();
			if (symbol == null)
			{
				WriteNullProperty(name);
				return;
			}

			if (symbol is SimpleMarkerSymbol)
			{
				WriteSimpleMarkerSymbolProperty(name, (SimpleMarkerSymbol)symbol);
				return;
			}

			if (symbol is SimpleLineSymbol)
			{
				WriteSimpleLineSymbolProperty(name, (SimpleLineSymbol)symbol);
				return;
			}

			if (symbol is SimpleFillSymbol)
			{
				WriteSimpleFillSymbolProperty(name, (SimpleFillSymbol)symbol);
				return;
			}

			if (symbol is PictureMarkerSymbol)
			{
				WritePictureMarkerSymbolProperty(name, (PictureMarkerSymbol)symbol);
				return;
			}

			if (symbol is PictureFillSymbol)
			{
				WritePictureFillSymbol(name, (PictureFillSymbol)symbol);
				return;
			}

			if (symbol is SimpleTextSymbol)
			{
				WriteSimpleTextSymbol(name, (SimpleTextSymbol)symbol);
				return;
			}

			StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("type", "unsupportedType");
			AppendPropertyIndented("typeName", symbol.GetType().ToString());
			EndObjectIndented();
		}

		/// <summary>
		/// The colors go through AppendColor, and horizontalAlignment appears only when specified.
		/// The font object is always written with family. Size, style, weight and decoration are
		/// added only when specified, each as an enum name where one applies.
		/// </summary>
		private void WriteSimpleTextSymbol(string name, SimpleTextSymbol sts)
		{
			if (sts == null)
			{
				WriteNullProperty(name);
				return;
			}
			StartProperty(name);
			StartObjectIndented();

			WritePropertyIndented("type", "esriTS");
			AppendColor("color", sts.Color);
			AppendColor("backgroundColor", sts.BackgroundColor);
			AppendColor("borderLineColor", sts.OutlineColor);
			AppendPropertyIndented("verticalAlignment", Enum.GetName(typeof(esriSimpleTextVerticalAlignment), sts.VerticalAlignment));
			if (sts.HorizontalAlignmentSpecified)
				AppendPropertyIndented("horizontalAlignment", Enum.GetName(typeof(esriSimpleTextHorizontalAlignment), sts.HorizontalAlignment));
			AppendPropertyIndented("rightToLeft", sts.RightToLeft);
			AppendPropertyIndented("angle", sts.Angle);
			AppendPropertyIndented("xoffset", sts.XOffset);
			AppendPropertyIndented("yoffset", sts.YOffset);
			AddSeparatorIndented();

			StartProperty("font");
			StartObjectIndented();
			WritePropertyIndented("family", sts.FontFamilyName);
			if (sts.SizeSpecified)
				AppendPropertyIndented("size", sts.Size);
			if (sts.FontStyleSpecified)
				AppendPropertyIndented("style", Enum.GetName(typeof(esriFontStyle), sts.FontStyle));
			if (sts.FontWeightSpecified)
				AppendPropertyIndented("weight", Enum.GetName(typeof(esriFontWeight), sts.FontWeight));
			if (sts.FontDecorationSpecified)
				AppendPropertyIndented("decoration", Enum.GetName(typeof(esriFontDecoration), sts.FontDecoration));
			EndObjectIndented();

			EndObjectIndented();
		}

		/// <summary>
		/// Picture bytes are Base64-encoded into imageData, or written as null when missing.
		/// contentType is always "image/png". An unspecified width is written as null, and height
		/// is taken from Size.
		/// </summary>
		private void WritePictureMarkerSymbolProperty(string name, PictureMarkerSymbol pms)
		{
			if (pms == null)
			{
				WriteNullProperty(name);
				return;
			}
			StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("type", "esriPMS");
			AppendPropertyIndented("url", pms.PictureUri);
			if (pms.Picture != null)
			{
				string b64 = Convert.ToBase64String(pms.Picture);
				AppendPropertyIndented("imageData", b64);
			}
			else
				AppendNullPropertyIndented("imageData");
			AppendPropertyIndented("contentType", "image/png");
			AppendColor("color", pms.Color);
			if (pms.WidthSpecified)
				AppendPropertyIndented("width", pms.Width);
			else
				AppendNullPropertyIndented("width");
			AppendPropertyIndented("height", pms.Size);
			AppendPropertyIndented("angle", pms.Angle);
			AppendPropertyIndented("xoffset", pms.XOffset);
			AppendPropertyIndented("yoffset", pms.YOffset);
			EndObjectIndented();
		}

		/// <summary>
		/// Each optional number that is not specified is written as null rather than left out. The
		/// outline goes through WriteSymbol, which supplies its own comma, and only when an outline
		/// is set.
		/// </summary>
		private void WritePictureFillSymbol(string name, PictureFillSymbol pfs)
		{
			if (pfs == null)
			{
				WriteNullProperty(name);
				return;
			}
			StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("type", "esriPFS");
			AppendPropertyIndented("url", pfs.PictureUri);

			if (pfs.Picture != null)
			{
				string b64 = Convert.ToBase64String(pfs.Picture);
				AppendPropertyIndented("imageData", b64);
			}
			else
				AppendNullPropertyIndented("imageData");

			AppendPropertyIndented("contentType", "image/png");
			AppendColor("color", pfs.Color);
			if (pfs.Outline != null)
				WriteSymbol("outline", pfs.Outline, true);
			if (pfs.WidthSpecified)
				AppendPropertyIndented("width", pfs.Width);
			else
				AppendNullPropertyIndented("width");
			if (pfs.HeightSpecified)
				AppendPropertyIndented("height", pfs.Height);
			else
				AppendNullPropertyIndented("height");
			if (pfs.AngleSpecified)
				AppendPropertyIndented("angle", pfs.Angle);
			else
				AppendNullPropertyIndented("angle");
			if (pfs.XOffsetSpecified)
				AppendPropertyIndented("xoffset", pfs.XOffset);
			else
				AppendNullPropertyIndented("xoffset");
			if (pfs.YOffsetSpecified)
				AppendPropertyIndented("yoffset", pfs.YOffset);
			else
				AppendNullPropertyIndented("yoffset");
			AppendPropertyIndented("xscale", pfs.XScale);
			AppendPropertyIndented("yscale", pfs.YScale);
			EndObjectIndented();
		}

		/// <summary>
		/// The outline is cast to SimpleLineSymbol, so a different outline type throws
		/// InvalidCastException, while a null outline gives "outline" : null.
		/// </summary>
		private void WriteSimpleFillSymbolProperty(string name, SimpleFillSymbol simpleFillSymbol)
		{
			if (simpleFillSymbol == null)
			{
				WriteNullProperty(name);
				return;
			}
			string style = Enum.GetName(typeof(esriSimpleFillStyle), simpleFillSymbol.Style);
			StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("type", "esriSFS");
			AppendPropertyIndented("style", style);
			AppendColor("color", simpleFillSymbol.Color);
			AddSeparatorIndented();
			WriteSimpleLineSymbolProperty("outline", (SimpleLineSymbol)simpleFillSymbol.Outline);
			EndObjectIndented();
		}

		/// <summary>
		/// The style is the enum name of the line style, followed by color and width.
		/// </summary>
		private void WriteSimpleLineSymbolProperty(string name, SimpleLineSymbol simpleLineSymbol)
		{
			if (simpleLineSymbol == null)
			{
				WriteNullProperty(name);
				return;
			}
			string style = Enum.GetName(typeof(esriSimpleLineStyle), simpleLineSymbol.Style);
			StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("type", "esriSLS");
			AppendPropertyIndented("style", style);
			AppendColor("color", simpleLineSymbol.Color);
			AppendPropertyIndented("width", simpleLineSymbol.Width);
			EndObjectIndented();
		}

		/// <summary>
		/// The outline object appears only when OutlineColor is set. It pairs that color with
		/// OutlineSize as the width.
		/// </summary>
		private void WriteSimpleMarkerSymbolProperty(string name, SimpleMarkerSymbol simpleMarkerSymbol)
		{
			if (simpleMarkerSymbol == null)
			{
				WriteNullProperty(name);
				return;
			}
			string style = Enum.GetName(typeof(esriSimpleMarkerStyle), simpleMarkerSymbol.Style);
			StartProperty(name);
			StartObjectIndented();
			WritePropertyIndented("type", "esriSMS");
			AppendPropertyIndented("style", style);
			AppendColor("color", simpleMarkerSymbol.Color);
			AppendPropertyIndented("size", simpleMarkerSymbol.Size);
			AppendPropertyIndented("angle", simpleMarkerSymbol.Angle);
			AppendPropertyIndented("xoffset", simpleMarkerSymbol.XOffset);
			AppendPropertyIndented("yoffset", simpleMarkerSymbol.YOffset);
			if (simpleMarkerSymbol.OutlineColor != null)
			{
				StartAppendPropertyIndented("outline");
				StartObjectIndented();
				WriteColor("color", simpleMarkerSymbol.OutlineColor);
				AppendPropertyIndented("width", simpleMarkerSymbol.OutlineSize);
				EndObjectIndented();
			}
			EndObjectIndented();
		}

		/// <summary>
		/// The separator and newline come before WriteColor, which then starts its own line through
		/// WriteArrayProperty.
		/// </summary>
		private void AppendColor(string name, Color color)
		{
			AddSeparatorIndented();
			WriteColor(name, color);
		}

		/// <summary>
		/// Only RgbColor values are written. Any other Color subtype, like null, becomes a null
		/// member. The components go out as an integer array through WriteArrayProperty: red 255,
		/// green 0, blue 0 and alpha 255 give [255, 0, 0, 255].
		/// </summary>
		private void WriteColor(string name, Color color)
		{
			if (color == null)
			{
				WriteNullProperty(name);
				return;
			}
			RgbColor rgb = color as RgbColor;
			if (rgb == null)
			{
				WriteNullProperty(name);
				return;
			}
			int[] args = new int[] { rgb.Red, rgb.Green, rgb.Blue, rgb.AlphaValue };
			WriteArrayProperty(name, args, false);
		}
		#endregion

		// Performs any cleanup operations
		public void Dispose()
		{
			// Closes the TextWriter given to the constructor, so the caller must not write to it
			// after disposal.
			writer.Flush();
			writer.Close();
		}

		// Encodes a string to be correctly embedded in a JSON string. 
		private static string EncodeString(string value)
		{
			// The builder is created only when the first character that needs escaping is found,
			// so a string with nothing to escape is returned as the same instance. Runs of plain
			// characters are counted and copied with a single Append. Example: a"b copies "a",
			// appends \", counts b, and copies it at the end, giving a\"b.
			StringBuilder sb = null;

			if (string.IsNullOrEmpty(value))
				return string.Empty;

			// the string isn't empty, so we need to check for characters to encode

			int startIndex = 0;
			int count = 0;
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				// if this character needs to be escaped and we haven't allocated the StringBuilder yet then do so now
				if (c == '\r' || c == '\t' || c == '"' || c == '<' || c == '>' || c == '\\' || c == '\n' || c == '\b' ||
				    c == '\f' || c < ' ')
				{
					// Before the escape is written, the plain run seen since the last escape is
					// flushed.
					if (sb == null)
						sb = new StringBuilder(value.Length + 5);
					if (count > 0)
						sb.Append(value, startIndex, count);

					// The next plain run starts just after the escaped character.
					startIndex = i + 1;
					count = 0;
				}

				// check the character to see if it needs to be escaped
				switch (c)
				{
					case '\r':
						sb.Append("\\r");
						break;
					case '\t':
						sb.Append("\\t");
						break;
					case '"':
						sb.Append("\\\"");
						break;
					case '\\':
						sb.Append("\\\\");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '\b':
						sb.Append("\\b");
						break;
					case '\f':
						sb.Append("\\f");
						break;
					case '<':
					case '>':
						AppendCharAsUnicode(sb, c);
						break;
					default:
						if (c < ' ')
						{
							// Encode control charactors...
							AppendCharAsUnicode(sb, c);
						}
						else
						{
							count++;
						}
						break;
				}
			}

			// When no character needed escaping, the input is returned unchanged.
			if (sb == null)
				return value;

			// append any string if necessary
			if (count > 0)
				sb.Append(value, startIndex, count);

			return sb.ToString();
		}

		private static void AppendCharAsUnicode(StringBuilder builder, char c)
		{
			builder.Append("\\u");
			builder.AppendFormat(CultureInfo.InvariantCulture, "{0:x4}", (int)c);
		}

		/// <summary>
		/// When the result has exactly one value and it is a data file holding embedded bytes of
		/// DataType "JSON", those bytes are decoded as UTF-8 and written raw as the whole response.
		/// Any other result gives an object whose results member is an empty array.
		/// </summary>
		internal void WriteExecuteTaskResult(ESRI.ArcGIS.REST.GPServer.SubmitGPTaskRequestHandler handler)
		{
			if (handler.ExecuteResult != null && handler.ExecuteResult.Values != null)
			{
				if (handler.ExecuteResult.Values.Length == 1)
				{
					GPValue v = handler.ExecuteResult.Values[0];
					if (v != null)
					{
						GPDataFile file = v as GPDataFile;
						if (file != null && file.Data != null && file.Data.EmbeddedData != null && file.DataType == "JSON")
						{

							WriteRawJson(Encoding.UTF8.GetString(file.Data.EmbeddedData));
							return;
						}
					}
				}
			}
			StartObject();
			StartPropertyIndented("results");
			StartArray();
			EndArray();
			EndObjectIndented();
		}

		/// <summary>
		/// The value object holds a features array and exceededTransferLimit. That flag is written
		/// as the quoted string "true" or "false", because the string overload is used.
		/// </summary>
		private void WriteRecordSet(GPRecordSet rs)
		{
			StartAppendPropertyIndented("value");
			StartObject();

			StartPropertyIndented("features");
			StartArray();
			WriteRecords(rs.RecordSet, -1);
			EndArrayIndented();
			AppendPropertyIndented("exceededTransferLimit", rs.ExceededTransferLimit ? "true" : "false");

			EndObjectIndented();
		}

		/// <summary>
		/// geometryType, spatialReference and features appear only when GPUtils.GetGeomFromFields
		/// succeeds. exceededTransferLimit is then appended as a quoted string.
		/// </summary>
		private void WriteFeatureRecordSetLayerResultParameter(GPFeatureRecordSetLayer layer)
		{
			StartAppendPropertyIndented("value");
			StartObject();
			esriGeometryType geomType;
			SpatialReference sr;
			int geomFieldIndex;
			if (GPUtils.GetGeomFromFields(layer.RecordSet, out geomType, out sr, out geomFieldIndex))
			{
				WritePropertyIndented("geometryType", Enum.GetName(typeof(esriGeometryType), geomType));
				AppendSpatialReferenceProperty("spatialReference", sr);
				StartAppendPropertyIndented("features");
				StartArray();
				WriteRecords(layer.RecordSet, geomFieldIndex);
				EndArrayIndented();

			}
			AppendPropertyIndented("exceededTransferLimit", layer.ExceededTransferLimit ? "true" : "false");
			EndObjectIndented();
		}

		public void WriteRecords(RecordSet recordSet, int geometryFieldIndex)
		{
			WriteRecords(recordSet, geometryFieldIndex, true);
		}

		/// <summary>
		/// Keys are chosen once for all records. Each record becomes an object with an optional
		/// geometry member and then the attributes, leaving out the geometry column. Example:
		/// fields OBJECTID, Shape and NAME with geometryFieldIndex 1 give attributes OBJECTID and
		/// NAME. Records and Fields must not be null.
		/// </summary>
		public void WriteRecords(RecordSet recordSet, int geometryFieldIndex, bool preferFieldAlias)
		{
			Record[] records = recordSet.Records;
			Field[] fields = recordSet.Fields.FieldArray;
			int fieldCount = fields.Length;

			string[] names = new string[fields.Length];
			for (int i = 0; i < fieldCount; ++i)
			{
				// With an alias "Name" and a name "NAME", preferFieldAlias true gives the key Name
				// and false gives NAME. An empty preferred value falls back to the other.
				if (preferFieldAlias)
					names[i] = string.IsNullOrEmpty(fields[i].AliasName) ? fields[i].Name : fields[i].AliasName;
				else
					names[i] = string.IsNullOrEmpty(fields[i].Name) ? fields[i].AliasName : fields[i].Name;
			}

			for (int i = 0; i < records.Length; ++i)
			{
				Record record = records[i];

				// Records after the first get a comma and a new line before their brace.
				if (i > 0)
					StartAppendObjectIndented();
				else
					StartObjectIndented();

				if (geometryFieldIndex != -1)
				{
					// Only point, polyline and polygon values produce a geometry member.
					if (record.Values[geometryFieldIndex] is ESRI.ArcGIS.ADF.ArcGISServer.PointN)
						WritePointPropertyIndented("geometry", (ESRI.ArcGIS.ADF.ArcGISServer.PointN)record.Values[geometryFieldIndex]);
					else if (record.Values[geometryFieldIndex] is ESRI.ArcGIS.ADF.ArcGISServer.PolylineN)
						WritePolylinePropertyIndented("geometry", (ESRI.ArcGIS.ADF.ArcGISServer.PolylineN)record.Values[geometryFieldIndex]);
					else if (record.Values[geometryFieldIndex] is ESRI.ArcGIS.ADF.ArcGISServer.PolygonN)
						WritePolygonPropertyIndented("geometry", (ESRI.ArcGIS.ADF.ArcGISServer.PolygonN)record.Values[geometryFieldIndex]);
				}

				// With a geometry column the attributes member needs a comma, because a geometry
				// member was expected before it.
				if (geometryFieldIndex != -1)
					StartAppendPropertyIndented("attributes");
				else
					StartPropertyIndented("attributes");

				StartObject();

				bool hasWritten = false;
				for (int j = 0; j < fieldCount; ++j)
				{
					if (j != geometryFieldIndex)
					{
						// The first attribute written carries no comma and every later one carries
						// one, so skipping the geometry column keeps the separators right.
						if (!hasWritten)
							WritePropertyIndented(names[j], record.Values[j], fields[j].Type);
						else
							AppendPropertyIndented(names[j], record.Values[j], fields[j].Type);

						hasWritten = true;
					}
				}
				EndObjectIndented();
				EndObjectIndented();
			}
			return;
		}

		/// <summary>
		/// The job object holds jobId, jobStatus as the enum name, then results, inputs and
		/// messages. A null Result gives results as [].
		/// </summary>
		internal void WriteGPJobResult(ESRI.ArcGIS.REST.GPServer.GPJobRequestHandler handler)
		{
			StartObjectIndented();
			WritePropertyIndented("jobId", handler.JobID);
			AppendPropertyIndented("jobStatus", Enum.GetName(typeof(esriJobStatus), handler.JobStatus));
			AppendGPParamValues("results", handler.OutputParameters, handler.Result == null ? null : handler.Result.Values, handler.ResultMapServerName);
			AppendGPParamValues("inputs", handler.InputParameters, handler.JobInputs, handler.ResultMapServerName);
			AppendGPJobMessages("messages", handler.JobMessages);
			EndObjectIndented();
		}

		/// <summary>
		/// Null values give []. Otherwise each parameter becomes a member of an object, paired with
		/// the value at the same position, so values must be at least as long as inputs.
		/// </summary>
		private void AppendGPParamValues(string type, List<GPParameterInfo> inputs, GPValue[] values, string resultsMapServerName)
		{
			StartAppendPropertyIndented(type);
			if (values != null)
			{
				StartObject();
				for (int i = 0; i < inputs.Count; i++)
				{
					if (i > 0)
						AddSeparator();
					WriteGPValueParamProperty(inputs[i].Name, type, values[i], resultsMapServerName);
				}
				EndObjectIndented();
			}
			else
			{
				StartArray();
				EndArray();
			}
		}

		private void WriteGPValueParamProperty(string name, string type, GPValue gpValue, string resultMap)
		{
			// The URL is the section type and the parameter name joined by '/', so results and
			// out_features give "results/out_features".
			string url = string.Format("{0}/{1}", type, name);

			// Each member's object holds only that paramUrl.
			StartPropertyIndented(name);
			StartObject();
			WriteProperty("paramUrl", url);
			EndObject();
		}

		/// <summary>
		/// A null array gives []. Each message becomes a compact object holding type, as the
		/// esriJobMessageType name, and description.
		/// </summary>
		public void WriteGPJobMessages(string name, JobMessage[] messages)
		{
			StartProperty(name);
			if (messages != null)
			{
				StartArrayIndented();
				for (int i = 0; i < messages.Length; i++)
				{
					if (i > 0)
						AddSeparatorIndented();
					StartObject();
					JobMessage jm = messages[i];
					WriteProperty("type", Enum.GetName(typeof(esriJobMessageType), jm.MessageType));
					AppendProperty("description", jm.MessageDesc);
					EndObject();
				}
				EndArrayIndented();
			}
			else
			{
				StartArray();
				EndArray();
			}
		}

		private void AppendGPJobMessages(string name, JobMessage[] messages)
		{
			AddSeparatorIndented();
			WriteGPJobMessages(name, messages);
		}

		/// <summary>
		/// When writeType is set, geometryType comes first, followed by its own separator. The
		/// array elements are unnamed geometries chosen by geomType, so every element must be of
		/// the matching concrete class or its cast throws. Any other geomType gives an empty array.
		/// </summary>
		internal void WriteGeometryArrayProperty(string name, Geometry[] geometry, esriGeometryType geomType, bool writeType)
		{
			if (writeType)
			{
				WriteIndentedLine();
				WriteProperty("geometryType", geomType.ToString());
				AddSeparatorIndented();
			}
			StartPropertyIndented(name);
			WriteIndentedLine();
			StartArray();
			switch (geomType)
			{
				case esriGeometryType.esriGeometryPoint:
					WritePointArray(geometry);
					break;
				case esriGeometryType.esriGeometryPolyline:
					WritePolylineArray(geometry);
					break;
				case esriGeometryType.esriGeometryPolygon:
					WritePolygonArray(geometry);
					break;
				case esriGeometryType.esriGeometryMultipoint:
					WriteMultiPointArray(geometry);
					break;
				case esriGeometryType.esriGeometryEnvelope:
					WriteExtentArray(geometry);
					break;
			}
			EndArrayIndented();
		}

		internal void WriteExtentArrayProperty(string name, Geometry[] envelope)
		{
			StartPropertyIndented(name);
			WriteIndentedLine();
			StartArray();
			WriteExtentArray(envelope);
			EndArrayIndented();
		}

		/// <summary>
		/// Extent elements open with StartObject, so after the bare comma each extent starts on the
		/// same line.
		/// </summary>
		private void WriteExtentArray(Geometry[] envelope)
		{
			for (int i = 0; i < envelope.Length; i++)
			{
				if (i > 0)
					AddSeparator();
				WriteExtentProperty(null, (EnvelopeN)envelope[i]);
			}
		}

		/// <summary>
		/// This overload takes Geometry[] and writes full point objects, while the Point[] overload
		/// writes bare [x, y] pairs; overload resolution picks one by the argument's declared type.
		/// </summary>
		private void WritePointArray(Geometry[] geometry)
		{
			for (int i = 0; i < geometry.Length; i++)
			{
				if (i > 0)
					AddSeparator();
				WritePointProperty(null, (PointN)geometry[i]);
			}
		}

		private void WritePolylineArray(Geometry[] geometry)
		{
			for (int i = 0; i < geometry.Length; i++)
			{
				if (i > 0)
					AddSeparator();
				WritePolylineProperty(null, (PolylineN)geometry[i]);
			}
		}

		private void WritePolygonArray(Geometry[] geometry)
		{
			for (int i = 0; i < geometry.Length; i++)
			{
				if (i > 0)
					AddSeparator();
				WritePolygonProperty(null, (PolygonN)geometry[i]);
			}
		}

		private void WriteMultiPointArray(Geometry[] geometry)
		{
			for (int i = 0; i < geometry.Length; i++)
			{
				if (i > 0)
					AddSeparator();
				WriteMultipointProperty(null, (MultipointN)geometry[i]);
			}
		}

		/// <summary>
		/// displayFieldName starts from the layer's DisplayField and is replaced by the alias at
		/// that field's position when RestUtils.GetFieldIndex finds it. A result whose layer is not
		/// found gets an empty layer name and display name.
		/// </summary>
		internal void WriteIdentifyResults(ESRI.ArcGIS.ADF.ArcGISServer.MapServerIdentifyResult[] results, ESRI.ArcGIS.ADF.ArcGISServer.MapLayerInfo[] mapLayerInfos, bool returnGeometry)
		{
			StartPropertyIndented("results");
			StartArray();
			bool first = true;
			foreach (ESRI.ArcGIS.ADF.ArcGISServer.MapServerIdentifyResult result in results)
			{
				ESRI.ArcGIS.ADF.ArcGISServer.MapLayerInfo layerInfo = RestUtils.GetLayerInfoById(mapLayerInfos, result.LayerID);
				string displayName = (layerInfo != null ? layerInfo.DisplayField : "");
				if (layerInfo != null)
				{
					int index = RestUtils.GetFieldIndex(layerInfo.Fields, layerInfo.DisplayField);
					if (index != -1)
						displayName = layerInfo.FieldAliases[index];
				}
				if (!first)
					AddSeparator();
				StartObjectIndented();
				WritePropertyIndented("layerId", result.LayerID);
				AppendPropertyIndented("layerName", (layerInfo != null ? layerInfo.Name : ""));
				AppendPropertyIndented("value", result.Name);
				AppendPropertyIndented("displayFieldName", displayName);
				AppendPropertySetProperty("attributes", result.Properties);
				if (returnGeometry)
					AppendGeometryProperty(result.Shape, "geometryType", "geometry");
				EndObjectIndented();
				first = false;
			}
			EndArrayIndented();
		}

		/// <summary>
		/// Writes the type member and then the geometry member, each after a comma. A null geometry
		/// or any type not listed writes nothing, so no stray comma is left either.
		/// </summary>
		public void AppendGeometryProperty(ESRI.ArcGIS.ADF.ArcGISServer.Geometry geometry, string geomTypeName, string geomName)
		{
			if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.PointN)
			{
				AppendPropertyIndented(geomTypeName, "esriGeometryPoint");
				AddSeparatorIndented();
				WritePointProperty(geomName, (ESRI.ArcGIS.ADF.ArcGISServer.PointN)geometry);
			}
			else if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.PolylineN)
			{
				AppendPropertyIndented(geomTypeName, "esriGeometryPolyline");
				AddSeparatorIndented();
				WritePolylineProperty(geomName, (ESRI.ArcGIS.ADF.ArcGISServer.PolylineN)geometry);
			}
			else if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.PolygonN)
			{
				AppendPropertyIndented(geomTypeName, "esriGeometryPolygon");
				AddSeparatorIndented();
				WritePolygonProperty(geomName, (ESRI.ArcGIS.ADF.ArcGISServer.PolygonN)geometry);
			}
			else if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.EnvelopeN)
			{
				AppendPropertyIndented(geomTypeName, "envelope");
				AddSeparatorIndented();
				WriteExtentProperty(geomName, (ESRI.ArcGIS.ADF.ArcGISServer.EnvelopeN)geometry);
			}
			else if (geometry is ESRI.ArcGIS.ADF.ArcGISServer.MultipointN)
			{
				AppendPropertyIndented(geomTypeName, "esriGeometryMultipoint");
				AddSeparatorIndented();
				WriteMultipointProperty(geomName, (ESRI.ArcGIS.ADF.ArcGISServer.MultipointN)geometry);
			}
		}

		/// <summary>
		/// A null or empty result array gives an empty array. layerInfo is read without a null
		/// check, so every result's LayerID must have an entry in mapLayerInfos.
		/// </summary>
		internal void WriteFindResults(MapServerFindResult[] results, MapLayerInfo[] mapLayerInfos, bool returnGeometry)
		{
			StartPropertyIndented("results");
			StartArray();
			if (results != null && results.Length > 0)
			{
				bool first = true;
				foreach (MapServerFindResult result in results)
				{
					ESRI.ArcGIS.ADF.ArcGISServer.MapLayerInfo layerInfo = RestUtils.GetLayerInfoById(mapLayerInfos, result.LayerID);
					if (!first)
						AddSeparator();
					StartObjectIndented();
					WritePropertyIndented("layerId", result.LayerID);
					AppendPropertyIndented("layerName", (String.IsNullOrEmpty(layerInfo.Name) ? "" : layerInfo.Name));
					AppendPropertyIndented("displayFieldName", (String.IsNullOrEmpty(layerInfo.DisplayField) ? "" : layerInfo.DisplayField));
					AppendPropertyIndented("foundFieldName", result.FieldName);
					AppendPropertyIndented("value", result.Value);
					AppendPropertySetProperty("attributes", result.Properties);
					if (returnGeometry)
						AppendGeometryProperty(result.Shape, "geometryType", "geometry");
					EndObjectIndented();
					first = false;
				}
			}
			EndArrayIndented();
		}

		/// <summary>
		/// Writes a comma with no newline. Then all nodes and their descendants go into one flat
		/// array through AddGlobeLayer.
		/// </summary>
		internal void AppendGlobeLayers(string name, List<ESRI.ArcGIS.REST.GlobeServer.LayerNode> nodes)
		{
			AddSeparator();
			StartPropertyIndented(name);
			StartArray();
			bool first = true;
			foreach (GlobeServer.LayerNode node in nodes)
			{
				AddGlobeLayer(node, first);
				first = false;
			}
			EndArrayIndented();
		}

		/// <summary>
		/// Each node becomes a compact id and name object, followed by its children in depth-first
		/// order, all in the same array, with a comma before each one after the first.
		/// </summary>
		private void AddGlobeLayer(GlobeServer.LayerNode node, bool first)
		{
			if (!first)
				AddSeparator();
			StartObjectIndented();
			WriteProperty("id", node.LayerID);
			AppendProperty("name", node.Name);
			EndObject();

			foreach (GlobeServer.LayerNode child in node.Children)
				AddGlobeLayer(child, false);
		}

		/// <summary>
		/// id is written with no comma, so this must start an enclosing object. minDistance and
		/// maxDistance go out as quoted ToString text rather than numbers, and extent appears only
		/// when the layer has one.
		/// </summary>
		internal void WriteGlobeLayer(GlobeServer.LayerNode layerNode)
		{
			WritePropertyIndented("id", layerNode.LayerID);
			AppendPropertyIndented("name", layerNode.Name);
			GlobeLayerInfo info = layerNode.GlobeLayerInfo;
			AppendPropertyIndented("type", info.LayerType);
			AppendPropertyIndented("description", info.Description);
			if (info.Extent != null)
				AppendExtentProperty("extent", info.Extent as EnvelopeN);
			AppendPropertyIndented("dataType", Enum.GetName(typeof(esriGlobeDataType), info.DataType));
			AppendPropertyIndented("minDistance", info.MinDistance.ToString());
			AppendPropertyIndented("maxDistance", info.MaxDistance.ToString());
			AppendPropertyIndented("samplingMOde", Enum.GetName(typeof(esriGlobeImageSamplingMode), info.SamplingMode));
			AppendPropertyIndented("baseID", info.BaseID);
			AppendPropertyIndented("baseOption", Enum.GetName(typeof(esriGlobeLayerBaseOption), info.BaseOption));
			AppendPropertyIndented("extrusionType", Enum.GetName(typeof(esriExtrusionType), info.ExtrusionType));
			AppendPropertyIndented("extrusionExpression", info.ExtrusionExpression);
			AppendPropertyIndented("cullMode", Enum.GetName(typeof(esri3DFaceCulling), info.CullMode));
			AppendPropertyIndented("copyrightText", info.CopyrightText);
			AppendPropertyIndented("displayField", info.DisplayField);
			AppendFieldsProperty("fields", info.Fields);
			GlobeServer.LayerNode parent = layerNode.Parent;
            
			// The parent is a compact id and name object, or the literal null for a top-level
			// layer.
			StartAppendPropertyIndented("parentLayer");
			if (parent != null)
			{
				StartObject();
				WriteProperty("id", parent.LayerID);
				AppendProperty("name", parent.Name);
				EndObject();
			}
			else
				writer.Write("null");

			// With no children the array opens and closes on one line as [].
			StartAppendPropertyIndented("subLayers");
			StartArray();
			if (layerNode.Children.Count > 0)
			{
				bool first = true;
				foreach (GlobeServer.LayerNode child in layerNode.Children)
				{
					if (!first)
						AddSeparator();
					StartObjectIndented();
					WriteProperty("id", child.LayerID);
					AppendProperty("name", child.Name);
					EndObject();
					first = false;
				}
				EndArrayIndented();
			}
			else
			{
				EndArray();
			}
		}

		/// <summary>
		/// Written without a leading comma, so it must be the first member of the open object. The
		/// object has one member, whose name is the caller's name and whose value is the
		/// description.
		/// </summary>
		private void WriteDeprecatedProperty(string name, string description)
		{
			StartPropertyIndented("DEPRECATED");
			StartObject();
			WritePropertyIndented(name, description);
			EndObjectIndented();
		}

		/// <summary>
		/// Always starts with a comma. The object's keys are field names. An inherited domain is
		/// written as {"type":"inherited"}, and any other domain goes through WriteDomain.
		/// </summary>
		public void WriteDomains(string subTypeFieldName, SubtypeInfo si)
		{
			StartAppendPropertyIndented("domains");
			bool first = true;
           
			StartObjectIndented();
			foreach (FieldDomainInfo domainInfo in si.FieldDomainInfos)
			{
				if (first)
					StartPropertyIndented(domainInfo.FieldName);
				else
					StartAppendPropertyIndented(domainInfo.FieldName);
				first = false;
				if (domainInfo.IsInherited)
				{
					StartObject();
					WriteProperty("type", "inherited");
					EndObject();
				}
				else
					WriteDomain(domainInfo.Domain);
			}
			EndObjectIndented();
		}

		/// <summary>
		/// Writes a coded-value or range domain object. A null domain or any other domain type
		/// writes nothing.
		/// </summary>
		public void WriteDomain(Domain domain)
		{
			CodedValueDomain cvd = domain as CodedValueDomain;
			RangeDomain rd = domain as RangeDomain;

			if (cvd != null)
			{
				WriteCodedValueDomain(domain, cvd);
				return;
			}
			if (rd != null)
			{
				WriteRangeDomain(domain, rd);
				return;
			}
		}

		/// <summary>
		/// The range array keeps the field's type, so MinValue and MaxValue must hold boxed values
		/// of exactly the unboxed type: DateTime for dates, float for single, and so on. A date
		/// range goes through the generic branch of WriteArrayProperty.
		/// </summary>
		public void WriteRangeDomain(Domain domain, RangeDomain rd)
		{
			StartObjectIndented();
			WritePropertyIndented("type", "range");
			AppendPropertyIndented("name", domain.DomainName);
			if (domain.FieldType == esriFieldType.esriFieldTypeDate)
			{
				List<DateTime> range = new List<DateTime>(2);
				range.Add((DateTime)rd.MinValue);
				range.Add((DateTime)rd.MaxValue);
				AppendArrayProperty("range", range, false);
			}
			else if (domain.FieldType == esriFieldType.esriFieldTypeSingle)
			{
				List<float> range = new List<float>(2);
				range.Add((float)rd.MinValue);
				range.Add((float)rd.MaxValue);
				AppendArrayProperty("range", range, false);
			}
			else if (domain.FieldType == esriFieldType.esriFieldTypeDouble)
			{
				List<double> range = new List<double>(2);
				range.Add((double)rd.MinValue);
				range.Add((double)rd.MaxValue);
				AppendArrayProperty("range", range, false);
			}
			else if (domain.FieldType == esriFieldType.esriFieldTypeInteger)
			{
				List<int> range = new List<int>(2);
				range.Add((int)rd.MinValue);
				range.Add((int)rd.MaxValue);
				AppendArrayProperty("range", range, false);
			}
			else if (domain.FieldType == esriFieldType.esriFieldTypeSmallInteger)
			{
				List<int> range = new List<int>(2);
				// Unboxing must match the boxed type exactly, so a boxed short is unboxed as short
				// and then widened. Unboxing it straight to int would throw InvalidCastException.
				range.Add((int)(short)rd.MinValue);
				range.Add((int)(short)rd.MaxValue);
				AppendArrayProperty("range", range, false);
			}
			else
			{
				// The throw comes after type and name have been written, so the stream holds an
				// unfinished object when this happens.
				throw new ArgumentException("Unsupported field type for range domain :  " + domain.FieldType.ToString());
			}
			EndObjectIndented();
		}

		/// <summary>
		/// Each coded value becomes a name and code object. The code goes through the object
		/// overload, so a numeric code comes out unquoted and a text code is quoted.
		/// </summary>
		public void WriteCodedValueDomain(Domain domain, CodedValueDomain cvd)
		{
			StartObjectIndented();
			WritePropertyIndented("type", "codedValue");
			AppendPropertyIndented("name", domain.DomainName);
			StartAppendPropertyIndented("codedValues");
			bool first = true;

			StartArray();
			foreach (CodedValue cv in cvd.CodedValues)
			{
				if (first)
					StartObjectIndented();
				else
				{
					StartAppendObjectIndented();
				}
				first = false;
				WritePropertyIndented("name", cv.Name);
				AppendPropertyIndented("code", cv.Code);
				EndObjectIndented();
			}
			EndArrayIndented();
			EndObjectIndented();
		}

		// this is a helper function to check that the number of '\' immediately before startIndex is odd or even. This is useful for checking quotes
		private static bool QuoteCountIsEven(string outStr, int startIndex)
		{
			// Counts the run of backslashes that ends at startIndex. Example: for ab\" with the
			// quote at 3, startIndex is 2, i stops at 1, and 2 - 1 = 1 is odd, so the quote is
			// escaped. With two backslashes the count is 2, even, and the quote really closes the
			// string.
			int i = startIndex;

			while (i >= 0 && outStr[i] == '\\')
				--i;

			// If this is even then we are an "open" quote, if it is odd we are an "end" quote.
			return (startIndex - i) % 2 == 0;
		}

		// Nicely formats (indents) a json string with the specified number of spaces per
		// indent and with the specified indent level
		public static byte[] PrettifyJson(int indentLvl, int indent, byte[] jsonBytes)
		{
			// Convert bytes to characters and create prettyJson
			string inStr = Encoding.UTF8.GetString(jsonBytes);
			// Decodes the bytes as UTF-8, reformats them with the string overload, and encodes the
			// result back to UTF-8.
			return Encoding.UTF8.GetBytes(PrettifyJson(indentLvl, indent, inStr));
		}

		// Nicely formats (indents) a json string with the specified number of spaces per
		// indent and with the specified indent level
		public static string PrettifyJson(int indentLvl, int indent, string outStr)
		{
			// Using a super-approximation that length of indented is about 1.04 * length of
			// regular to keep buffer resizing to a minimum
			StringBuilder newOutStr = new StringBuilder(outStr.Length + outStr.Length / 25);
			// Jumps from one structural character to the next, copies the text between them and
			// adds line breaks and indentation at each. Example with indent 2 and level 0:
			// {"a":1,"b":[2]} becomes {, "a" : 1, and "b" : [ on indented lines, then 2 one level
			// deeper, then ] and }, each on its own line.
			String indentStr = "";
			indentStr = indentStr.PadRight(indent, ' ');
			int curIndentLvl = indentLvl;
			// Quote characters are in this list so that quoted text is copied whole and braces or
			// commas inside strings are never treated as structure.
			char[] strtCharList = { '"', '\'', '{', '[', ',', '}', ']', ':' };

			int commaIndex = outStr.IndexOfAny(strtCharList);
			int lastCommaIndex = 0;
			bool quoted = false;
			while (commaIndex != -1 && commaIndex < outStr.Length)
			{
				switch (outStr[commaIndex])
				{
					case '\'':
					case '"':
						char qType = outStr[commaIndex];
						newOutStr.Append(outStr.Substring(lastCommaIndex, commaIndex - lastCommaIndex + 1));
						lastCommaIndex = commaIndex + 1;
						// A quote reached here always opens a string, so quoted turns true, the
						// matching close is found, and it turns false again in the same step.
						quoted = !quoted;
						if (quoted)
						{
							// search for an end quote
							commaIndex = outStr.IndexOf(qType, lastCommaIndex);
							// A candidate close quote is skipped when an odd run of backslashes
							// comes right before it, as QuoteCountIsEven decides.
							while (outStr[commaIndex - 1] == '\\' && !QuoteCountIsEven(outStr, commaIndex - 1))
								commaIndex = outStr.IndexOf(qType, commaIndex + 1);
							newOutStr.Append(outStr.Substring(lastCommaIndex, commaIndex - lastCommaIndex + 1));
							lastCommaIndex = commaIndex + 1;
							quoted = !quoted;
						}
						break;
					case ':':
						newOutStr.Append(outStr.Substring(lastCommaIndex, commaIndex - lastCommaIndex));
						// The colon becomes " : " with a space on each side.
						newOutStr.Append(" : ");
						//Check if next object starts with quote - remove quote
						if (outStr[commaIndex + 1] == '"' || outStr[commaIndex + 1] == '\'')
						{
							// When the value is a string, only the position moves, so the next
							// search lands on that quote and the quote case copies the whole
							// string.
							commaIndex++;
							lastCommaIndex = commaIndex;
						}
						else
						{
							// Any other first character of the value is copied here. An opening
							// bracket or brace also gets its newline and a deeper indent here,
							// because the search resumes after it.
							newOutStr.Append(outStr[commaIndex + 1]);
							if (outStr[commaIndex + 1] == '[' || outStr[commaIndex + 1] == '{')
							{
								newOutStr.AppendLine();
								curIndentLvl++;
								for (int i = 0; i < curIndentLvl; i++)
								{
									newOutStr.Append(indentStr);
								}
							}
							else if (outStr[commaIndex + 1] == '"' || outStr[commaIndex + 1] == '\'')
								quoted = !quoted;
							lastCommaIndex = commaIndex + 2;
							break;
						}
						break;
					case '[':
					case '{':
						// The level rises before the indent is written, so content after the
						// bracket sits one level deeper.
						curIndentLvl++;
						newOutStr.Append(outStr.Substring(lastCommaIndex, commaIndex - lastCommaIndex));
						newOutStr.Append(outStr[commaIndex]);
						newOutStr.AppendLine();
						for (int i = 0; i < curIndentLvl; i++)
						{
							newOutStr.Append(indentStr);
						}
						lastCommaIndex = commaIndex + 1;
						break;
					case ']':
					case '}':
						// Text before the closing bracket ends its line, and the bracket goes on
						// the next line at the reduced level.
						newOutStr.AppendLine(outStr.Substring(lastCommaIndex, commaIndex - lastCommaIndex));
						curIndentLvl--;
						for (int i = 0; i < curIndentLvl; i++)
						{
							newOutStr.Append(indentStr);
						}
						newOutStr.Append(outStr[commaIndex]);
						// A comma right after the close is kept with it and followed by a new
						// indented line, so closing a member and starting the next takes one step.
						if (commaIndex + 1 < outStr.Length && outStr[commaIndex + 1] == ',')
						{
							newOutStr.Append(outStr[commaIndex + 1]);
							newOutStr.AppendLine();
							for (int i = 0; i < curIndentLvl; i++)
							{
								newOutStr.Append(indentStr);
							}
							lastCommaIndex = commaIndex + 2;
							break;
						}
						lastCommaIndex = commaIndex + 1;
						break;
					default:
						// Only a comma reaches this case, since every other listed character has
						// its own. The comma ends the line, and the next member starts at the
						// current level.
						newOutStr.AppendLine(outStr.Substring(lastCommaIndex, commaIndex - lastCommaIndex + 1));
						for (int i = 0; i < curIndentLvl; i++)
						{
							newOutStr.Append(indentStr);
						}
						lastCommaIndex = commaIndex + 1;
						break;
				}

				// The search resumes after the text already copied.
				commaIndex = outStr.IndexOfAny(strtCharList, lastCommaIndex);
			}			

			return newOutStr.ToString();
		}

		/// <summary>
		/// Apply version number if version number should be prepended.
		/// </summary>
		/// <returns>String with version number pre-pended</returns>
		public static string AddVersion(string json)
		{
			// Inserts PrependString and a comma right after the first '{': with the prepended text
			// P, {"x":1} becomes {P,"x":1}. With no '{' the index is -1, so the text goes at the
			// very start. An empty PrependString leaves the json unchanged.
			int index = json.IndexOf('{');
			if (!String.IsNullOrEmpty(PrependString))
				json = json.Substring(0, index+1) + PrependString + "," + json.Substring(index+1);			
			return json;
		}
	}
}
