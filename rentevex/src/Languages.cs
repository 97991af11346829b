using System;
using System.Collections;
using System.IO;

namespace rentevex
{
	/// <summary>
	/// One UI language: languages/&lt;name&gt;.txt, one "english text=translated text" a line.
	/// </summary>
	public class Language
	{
		public string name = "";
		private Hashtable texts = new Hashtable();

		public Language(string name)
		{
			this.name = name;
		}

		public Language(string name, string file) : this(name)
		{
			StreamReader sr = new StreamReader(file);
			string line;
			while((line = sr.ReadLine()) != null)
			{
				int eq = line.IndexOf('=');
				if(eq > 0)
					texts[line.Substring(0, eq)] = line.Substring(eq + 1);
			}
			sr.Close();
		}

		public string Translate(string text)
		{
			string translated = (string)texts[text];
			if(translated == null)
				return text;
			return translated;
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// The languages in the program's languages folder, with "none" (no translation) first.
	/// </summary>
	public class Languages
	{
		public ArrayList languages = new ArrayList();
		private Language none = new Language("none");
		private Language current;

		public Languages()
		{
			current = none;
			languages.Add(none);
			string dir = Control.GetCurrentDirectory() + "/languages";
			if(Directory.Exists(dir))
			{
				string[] files = Directory.GetFiles(dir, "*.txt");
				Array.Sort(files);
				for(int i=0; i<files.Length; i++)
				{
					languages.Add(new Language(Path.GetFileNameWithoutExtension(files[i]), files[i]));
				}
			}
		}

		/// <summary>
		/// The language of that name (any case); "none" when there is no such language.
		/// </summary>
		public Language GetLanguage(string name)
		{
			for(int i=0; i<languages.Count; i++)
			{
				Language l = (Language)languages[i];
				if(String.Compare(l.name, name, true) == 0)
					return l;
			}
			return none;
		}

		public void SetCurrent(Language language)
		{
			if(language == null)
				current = none;
			else
				current = language;
		}

		/// <summary>
		/// Runs on every text draw: one table lookup, the text itself when it has no translation.
		/// </summary>
		public string Convert(string text)
		{
			if(text == null)
				return text;
			return current.Translate(text);
		}
	}
}
