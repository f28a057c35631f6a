/*
 * Lets a player car blow itself up, triggered by a key or controller press, a double tap or a
 * swipe up. Explode crashes the car and then spawns one explosion parented to it. mHasExploded
 * allows one explosion per spawn and is reset in OnSpawned. A tooltip appears until a first
 * successful detonation stores a PlayerPrefs flag. The first crash into a car of type "Pickup"
 * forces the explosion and unlocks an achievement.
 */
using UnityEngine;

public class Pickup : MonoBehaviour 
{
    PlayerCar mPlayerCar;

    public Explosion crashExplosion;

    private bool mFirstCrash = true;
    private bool mTooltipShown = false;
    private bool mHasExploded = false;
    
    static readonly string TooltipName = "DetonateTooltip";

    void Awake()
    {
        mPlayerCar = GetComponent<PlayerCar>();
        // On objects without a PlayerCar, no tooltip is set and Explode returns at once.
        if(mPlayerCar != null)
        {
            // A stored 0 means the player has never detonated, so the tooltip text is chosen for
            // the platform.
            if(PlayerPrefs.GetInt(TooltipName,0) == 0)
            {
                if(GamePlatform.IsButtonRemoteTV)
                {
                    Tooltip.Instance.tooltip = (TooltipName+"_TV").l();
                }
                else if(GamePlatform.isAppleTV)
                {
                    Tooltip.Instance.tooltip = (TooltipName+"_ATV").l();
                }
                else
                {
                    Tooltip.Instance.tooltip = TooltipName.l();
                }
                mTooltipShown = true;
            }
        }
    }

    void OnSpawned()
    {
        mHasExploded = false;
    }

    /// <summary>
    /// OnCrashed passes false, which hides the tooltip without saving the flag, so it shows again
    /// next run.
    /// </summary>
    void HideTooltip(bool success = true)
    {
        if(mTooltipShown)
        {
            if(success)
            {
                PlayerPrefs.SetInt(TooltipName,1);
            }
            Tooltip.DestroyTooltip();
            mTooltipShown = false;
        }
    }

    void Update()
    {
        // Space works on every platform, controller buttons only on TV; nothing counts while the
        // pause menu is visible.
        if((Input.GetKeyDown(KeyCode.Space) || (GamePlatform.IsTV && (InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action1).WasPressed || InControl.InputManager.ActiveDevice.GetControl(InControl.InputControlType.Action3).WasPressed || InControl.InputManager.ActiveControllerDevice.RightTrigger.WasPressed))) && !PauseMenu.Instance.mVisible)
        {
            Explode();
        }
    }
    
    void OnCrashed(Car car)
    {
        HideTooltip(false);
    }

    void Explode()
    {   
        if(mPlayerCar == null){
            return;
        }

        // Input is ignored before the run starts, with no Autobahn, or once the car has crashed.
        if(!mPlayerCar.gameStarted || mPlayerCar.car.Autobahn == null || mPlayerCar.car.HasCrashed)
        {
            return;
        }

        // After this crash, HasCrashed makes repeated presses return early above.
        mPlayerCar.car.Crash(0.0f);

        ForceExplode();

        HideTooltip();
    }

    void ForceExplode(){
        if(mHasExploded){
            return;
        }

        var explosion = (Explosion)Instantiate(crashExplosion,transform.position,Quaternion.identity);
        // Parenting the explosion makes it follow the car.
        explosion.transform.parent = transform;
        mHasExploded = true;
    }

    void HandleDoubleTap(){
        Explode();
    }

    void OnSwipeUp(){
        Explode();
    }

    void OnCarCrashedWithPlayer(Car otherCar){
        // Only the first crash counts; mFirstCrash is not reset in OnSpawned.
        if(!mFirstCrash){
            return;
        }
        if(otherCar != null && mPlayerCar != null && otherCar.carType.CompareTo("Pickup") == 0)
        {
            ForceExplode();
            AchievementManager.UnlockAchievement("TNT");
        }
        mFirstCrash = false;
    }

    private void DoAction()
    {
		if(mPlayerCar == null){
			return;
		}
        // The message goes to ExplodeTNT after a crash and to Explode before one;
        // DontRequireReceiver avoids an error when no component handles it.
        if(mPlayerCar.car.HasCrashed){
            SendMessage("ExplodeTNT",SendMessageOptions.DontRequireReceiver);
        }
        else{
            SendMessage("Explode",SendMessageOptions.DontRequireReceiver);
        } 
    }
}
