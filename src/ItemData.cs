/*
 * Base for shop items priced in diamonds; subclasses define what buying does.
 */
using MusicTwist.UI;
using MusicTwist;
using UnityEngine;
using CloudOnce;

public abstract class ItemData {
	public int id;
	public string title;
	public string des;
	public string iconName;
	public int diamond;
	
	public abstract void onBuy();
	
}
