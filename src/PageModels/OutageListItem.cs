/*
 * A tip's text, and a titled list of tips that forms one group per tip category.
 */
using System.Collections.Generic;
using BralaVik.Data.Models;

namespace BralaVik.PageModels
{
	public class OutageTipListItem
	{
		public string Content { get; set; }
	}

	public class OutageTipListItemGroup : List<OutageTipListItem>
	{
		public string Title { get; set; }
	}
}
