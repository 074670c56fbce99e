/*
 * Saves an object as JSON to a file and reads a file back as raw text, leaving parsing to the
 * caller.
 */
using System.IO;
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace WakeOnLan.Tool.Helpers;

public static class GlobalMethods
{
	public static void SaveToJson(object toSave, string filePath)
	{
		JsonSerializer jsonSerializer = new JsonSerializer();
		// StreamWriter overwrites any existing file at this path.
		using (StreamWriter streamWriter = new StreamWriter(filePath))
		{
			using (JsonWriter jsonWriter = new JsonTextWriter(streamWriter))
				jsonSerializer.Serialize(jsonWriter, toSave);
		}
	}

	public static string ReadFromJson(string filePath)
	{
		using (StreamReader streamReader = new StreamReader(filePath))
			return streamReader.ReadToEnd();
	}
}
