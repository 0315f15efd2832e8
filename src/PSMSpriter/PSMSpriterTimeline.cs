using System.Collections.Generic;

namespace PSMSpriter
{
	/**
	 * Represent a timeline description in the project file.  This is part
	 * of the animation system.
	 */
	public class PSMSpriterTimeline
	{
		public int id;
		public string name;
		
		/// <summary>
		/// Keys are kept in the order they are added; nothing here sorts them by time.
		/// </summary>
		public List<PSMSpriterKey> keys = new List<PSMSpriterKey>();
		
		public PSMSpriterTimeline(int id, string name)
		{
			this.id = id;
			this.name = name;
		}
		
		public void addKey(PSMSpriterKey key)
		{
			keys.Add(key);
		}
	}
}
