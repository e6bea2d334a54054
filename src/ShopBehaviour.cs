/*
 * Shop cell that starts as UNCOVER and flips once to COVERED on any reveal, boom or pick. Clicking
 * it while UNCOVER counts as an ordinary stone click, and clicking it afterwards opens the shop.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[DisallowMultipleComponent]
public class ShopBehaviour : StoneBehaviour {

	
    private string ShopSpriteResource;
	public override void SetFindPathScore() {
		if (this.State == StoneState.UNCOVER) {
			Map.SetFindPathScore (Pos, Utils.UNCOVER_FIND_PATH_SCORE);
		} else {
			Map.SetFindPathScore(Pos, Utils.OBSTACLE_FIND_PATH_SCORE);
		}
	}

	protected override void SetInitSpriteResource () {
		base.SetInitSpriteResource ();
		// Picks the revealed shop sprite from Map.Rand, so the choice comes from the map's random
		// source.
		ShopSpriteResource = Utils.ShopResources [Map.Rand.Next (Utils.ShopResources.Length)];
	}

	public override void OnPointerClick(PointerEventData eventData) {
		if (this.State == StoneState.UNCOVER) {

			if(BusyMgr.Instance.CheckBusyState("fight")) {
				return;
			}
			SweeperMgr.Instance.ProcessClickStone (this);
		} else {
			SweeperMgr.Instance.ProcessClickShop ();		
		}
	}

    /// <summary>
    /// Only UNCOVER changes, to COVERED. A boom or pick on an already revealed shop returns before
    /// path scores or sprites are touched.
    /// </summary>
    public override void ChangeState(bool isBoom = false, bool isPick = false, bool isIsolate = false)
    {
		if (isBoom || isPick) {
			if(State != StoneState.UNCOVER)
			{
				return;
			}
			State = StoneState.COVERED;
		} else {
			if (State == StoneState.UNCOVER) {
				State = StoneState.COVERED;
			}
		}
		SetFindPathScore ();
		RefreshStone (isIsolate);
    }

	public override void RefreshStone(bool isIsolate = false)
	{
		// The break effect plays whenever the state is not UNCOVER and Cover is false. The
		// isIsolate argument is not used here.
		if (State != StoneState.UNCOVER && Cover == false) {
			CombatMagic.PlayOnce(Utils.STONEBREAKMAGIC, transform.position);
		}
		switch (State) {
		case StoneState.UNCOVER :
			SetSpriteImage(InitSpriteResource);
			break;

		case StoneState.COVERED :
			SetSpriteImage(ShopSpriteResource);
			break;

		case StoneState.DESTORY :
			SetSpriteImage(ShopSpriteResource);
			break;
		}
	}

}
