/*
 * Turns the my_page_banner_info list of a response into Record objects, one per entry and in list
 * order. Each Record keeps a banner's path name, jump type and display window, and derives its
 * transition target from the jump type. Parse on the outer class empties Info first, so the list
 * holds only the latest response and stays empty when the key is missing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class QmaMyPageBannerInfoInstanceData
{
	public class Record
	{
		private string m_path_name;
		private int m_jump_type;
		private DateTime m_start_time;
		private DateTime m_end_time;
		private QmaEnums.TransitionTarget m_distination;
	
		public string PathName
		{
			get
			{
				return m_path_name;
			}
		}
		
		public int JumpType
		{
			get
			{
				return m_jump_type;
			}
		}
		
		public DateTime StartTime
		{
			get
			{
				return m_start_time;
			}
		}
		
		public DateTime EndTime
		{
			get
			{
				return m_end_time;
			}
		}
		
		public QmaEnums.TransitionTarget Distination
		{
			get
			{
				return m_distination;
			}
		}
		
		public void Parse(object _obj)
		{
		    Dictionary<string, object> obj = _obj as Dictionary<string, object>;
		    
		    if (obj.ContainsKey("path_name"))
		    {
		        m_path_name = obj["path_name"] + string.Empty;
		    }
		    
		    if (obj.ContainsKey("jump_type"))
		    {
		        m_jump_type = int.Parse(obj["jump_type"] + string.Empty);
		    }

		    if (obj.ContainsKey("start_time"))
		    {
		        // DateTime.Parse reads the text using the current culture; text it cannot read
		        // throws FormatException.
		        m_start_time = DateTime.Parse(obj["start_time"] + string.Empty);
		    }
		    
		    if (obj.ContainsKey("end_time"))
		    {
		        m_end_time = DateTime.Parse(obj["end_time"] + string.Empty);
		    }
		    
		    // Runs even when jump_type is missing, so the target then comes from the current jump
		    // type, which is 0 on a new Record; Enum.ToObject accepts any integer, whether or not
		    // a member is defined for it.
		    m_distination = (QmaEnums.TransitionTarget)System.Enum.ToObject(typeof(QmaEnums.TransitionTarget), m_jump_type);
		}
	}
	
	private List<Record> m_info = new List<Record>();
	
	public List<Record> Info
	{
		get
		{
			return m_info;
		}
	}
	
	public void Parse(object _obj)
	{
	    Dictionary<string, object> obj = _obj as Dictionary<string, object>;
	    
	    m_info.Clear();
	    
	    if (obj.ContainsKey("my_page_banner_info"))
	    {
	        IList list = obj["my_page_banner_info"] as IList;
	        for (int i = 0; i < list.Count; i++)
	        {
	            Record r = new Record();
	            r.Parse(list[i]);
	            m_info.Add(r);
	        }
	    }
	}
}
