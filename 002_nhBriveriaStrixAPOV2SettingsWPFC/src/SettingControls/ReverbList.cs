/*
 * Defines the reverb preset items shown by NahimicSettingsReverbComboBox, with an observable
 * collection type for binding. Each Reverb carries an integer Id and a display name that defaults
 * to a built-in table entry for Ids 0 to 5.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace ZaldeNix
{
	/// <summary>
	/// Observable, so a ComboBox bound to it shows items added after binding.
	/// </summary>
	public class ReverbList : ObservableCollection<Reverb>
	{}
	
	public class Reverb
	{
		public int Id
		{
			get
			{
				return _Id;
			}
			set
			{
				_Id = value;
			}
		}
		
		/// <summary>
		/// The bound check uses the length of _ReverbNames, while the default text comes from
		/// _ReverbNamesBriveria. Negative or too-large Ids give "Unknown" even when a custom name
		/// is set.
		/// </summary>
		public string Name
		{
			get
			{
				if (_Id < 0 || _Id >= _ReverbNames.Length) return "Unknown";
				if (_Name == null)
					return _ReverbNamesBriveria[_Id];
				else
					return _Name; 
			}
			set
			{
				_Name = value;
			}
		}
		
		public Reverb()
		{
			_Id = 0;
		}
		
		public Reverb(int id)
		{
			_Id = id;
		}
		
		/// <summary>
		/// Returning Name lets the ComboBox show names without an item template.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}
		
		private int _Id;
		private string _Name;
		
		/// <summary>
		/// Static shared instances: each list filled from this array holds these same objects, so
		/// changing one's Name affects every such list.
		/// </summary>
		public static readonly Reverb[] sPredefinedReverbs =
		{
			new Reverb(0),
			new Reverb(1),
			new Reverb(2),
			new Reverb(3),
			new Reverb(4),
			new Reverb(5),
		};
		
		private static readonly string[] _ReverbNames =
		{
			"Studio",
			"Theater",
			"Live",
			"Cave",
			"Church",
			"Stadium"
		};
		
		private static readonly string[] _ReverbNamesBriveria =
		{
			"Studio",
			"Theater",
			"Live",
			"Bathroom",
			"Church",
			"Stadium"
		};
	}
}
