/*
 * An interactable Thing that moves between idle, interacting and used states, showing a separate
 * effect for each one. A completed typing context puts it in the interacting state. For a map
 * portal, that also opens the map menu and subscribes to the menu-close event. Closing that menu
 * by cancelling returns it to idle, and closing it otherwise marks it used. Moving, stopping,
 * killing and context failure do nothing here.
 */
using UnityEngine;

public class Interactible : Thing
{
	public enum Type{MapPortal, WorldPortal, Chest}
	public enum InteractibleState {Idle, Interacting, Used}
	protected InteractibleState interactibleState;

	protected InteractibleModel model;

	protected Effect idleEffect;
	protected Effect interactingEffect;
	protected Effect usedEffect;

	protected new void Awake()
	{
		base.Awake();
	}

	protected override void HitSpecific (bool isContextComplete)
	{
		// A partial hit does nothing; only a completed context starts the interaction.
		if (isContextComplete == false)
			return;

		ChangeState(InteractibleState.Interacting);

		switch (model.type)
		{
			case Type.MapPortal:
				Game.instance.menuDirector.OpenMenu(MenuDirector.MenuState.MapMenu);
				Game.instance.menuDirector.OnCloseMenuEvent += MenuDirector_OnCloseMenuEvent;
				break;
		}
	}

	void MenuDirector_OnCloseMenuEvent (MenuDirector.MenuState menuState, bool isCancel)
	{
		if (menuState != MenuDirector.MenuState.MapMenu)
			return;

		if (model.type != Type.MapPortal)
			return;

		// Other menus closing leave the handler subscribed; it detaches only on a map-menu close
		// for a map portal.
		Game.instance.menuDirector.OnCloseMenuEvent -= MenuDirector_OnCloseMenuEvent;

		if (isCancel == true)
		{
			// On cancel, the inherent typing context is prepared again before returning to idle.
			PrepareInherentTypingContext();
			ChangeState(InteractibleState.Idle);
			return;
		}

		ChangeState(InteractibleState.Used);
	}

	protected override void KillSpecific ()
	{

	}

	protected override void DestroyMaterials ()
	{

	}

	public override void SetModelSpecific ()
	{
		model = (InteractibleModel) thingModel;
	}

	public override void Move (Vector3 target, System.Action<bool> onDoneCallback)
	{

	}

	public override void Stop ()
	{

	}

	protected override void StartThingSpecific ()
	{
		ChangeState(InteractibleState.Idle);
		isInvincible = true;
	}

	public override void OnContextFail ()
	{
		
	}

	protected void ChangeState (InteractibleState newState)
	{
		// Every state effect is finished and cleared first, so after the switch at most one of the
		// three effect fields is set.
		if (idleEffect != null)
			idleEffect.Done();

		if (interactingEffect != null)
			interactingEffect.Done();

		if (usedEffect != null)
			usedEffect.Done();

		idleEffect = null;
		interactingEffect = null;
		usedEffect = null;

		switch (newState)
		{
			case InteractibleState.Idle:
				idleEffect = PlayEffect(model.onIdleEffect);
				break;

			case InteractibleState.Interacting:
				interactingEffect = PlayEffect(model.onInteractingEffect);
				break;

			case InteractibleState.Used:
				usedEffect = PlayEffect(model.onUsedEffect);
				break;
		}

		interactibleState = newState;
	}
}
