/*
 * Animation data for one action plus its timed events. InitEvents binds every event to the hands
 * and entity, then sorts the events by time so they can be run in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityManager;

[Serializable]
public class ActionInfo {

	public string		animationName;
	public float		animationSpeed = 1f;
	public float		time;
	public string		prepAnimationName;
	public float		prepTime;
	public List<ActionEvent>	actionEvents = new List<ActionEvent>();

	public void InitEvents(Hands hands, Entity entity) {
		for(int i = 0; i < actionEvents.Count; i++) {
			actionEvents[i].Init(hands, entity);
		}
		actionEvents = actionEvents.OrderBy(a => a.time).ToList();
	}
}
