/*
 * Binds a floating bar to an entity's HP or stamina change event, chosen by the child BarMask's
 * attribute. It unbinds after a delay and then returns itself to the GameManager's pool. Register
 * must come before Release, since Release unsubscribes from the stored entity.
 */
using System.Collections;
using EntityManager;
using UnityEngine;

public class FloatBar : MonoBehaviour 
{
	private EntityInfo entityInfo;
	private BarMask barMask;

	public void Register(EntityInfo entityInfo)
	{
		// The mask is looked up once and reused across pool cycles.
		if (barMask == null)
			barMask = GetComponentInChildren<BarMask> ();
		
		this.entityInfo = entityInfo;

		// Any other attribute subscribes nothing.
		switch (barMask.attribute) 
		{
		    case Attribute.HP:
		        entityInfo.HpChanged += barMask.OnChange;
			    break;
		    case Attribute.Stamina:
		        entityInfo.StaminaChanged += barMask.OnChange;
			    break;
		}
	}

	public void Release()
    {
        StartCoroutine (DoRelease ());
    }

    IEnumerator DoRelease()
    {
        // Waits 30% of the mask's fade delay before detaching.
        yield return new WaitForSeconds(barMask.fadeDelay * 0.3f);

	    switch (barMask.attribute) 
		{
		    case Attribute.HP:
		        entityInfo.HpChanged -= barMask.OnChange;
			    break;
		    case Attribute.Stamina:
		        entityInfo.StaminaChanged -= barMask.OnChange;
			    break;
		}
		
	    // Reparented under the GameManager before being handed to FloatBarPool.
	    transform.SetParent(GameManager.Instance.transform);
	    barMask.RefreshDelay();

	    GameManager.Instance.FloatBarPool = this;
    }
}
