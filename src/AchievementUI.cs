/*
 * Builds a scrolling achievement list at startup. It adds one unlocked row per earned achievement,
 * one locked row with coin reward and stored progress per non-hidden unearned achievement, and one
 * locked row per hidden achievement whose text depends on its car group and whether that car is
 * unlocked. Every row is instantiated under this transform, wired to the shared panelTop and
 * selection rememberers, and its Button is collected into btns. Awake then chains the buttons for
 * controller navigation, with AchButton above and BackButton below. Update leaves the screen on a
 * back or pause input.
 */
using System;
using System.Collections.Generic;
using InControl;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class AchievementUI : MonoBehaviour
{

    public GameObject AchievementUnLockedPrefab;
    public GameObject AchievementLockedPrefab;
    public Button BackButton;


    public Button AchButton;
    public Camera UICam;

    public Scrollbar scrollBar;
    /// <summary>
    /// Set from btns.Count at the end of Awake, overwriting any inspector value.
    /// </summary>
    public int numElements;
    private List<string> earned;
    private List<string> names;
    private List<string> hidden;
    private List<string> all;
    private List<Button> btns;
    public RectTransform panelTop;
    public SelectionRememberer remembererBottom;
    public SelectionRememberer remembererTop;
    public SelectionRememberer remembererTop2;

    /// <summary>
    /// Values substituted as argument {0} into the description text of the listed ids; ids without
    /// an entry use their description text unformatted.
    /// </summary>
    private static readonly Dictionary<string, object> variables = Utils.CreateDictionary
    (
        "Vandal1", AchievementCostants.Vandal1,
        "Vandal2", AchievementCostants.Vandal2,
        "Vandal3", AchievementCostants.Vandal3,
        "Vandal4", AchievementCostants.Vandal4,
        "Vandal5", AchievementCostants.Vandal5,

        "CrashMaster1", AchievementCostants.CrashMaster1,
        "CrashMaster2", AchievementCostants.CrashMaster2,
        "CrashMaster3", AchievementCostants.CrashMaster3,
        "CrashMaster4", AchievementCostants.CrashMaster4,
        "CrashMaster5", AchievementCostants.CrashMaster5,

        "SmashUp1", AchievementCostants.SmashUp1,
        "SmashUp2", AchievementCostants.SmashUp2,
        "SmashUp3", AchievementCostants.SmashUp3,
        "SmashUp4", AchievementCostants.SmashUp4,
        "SmashUp5", AchievementCostants.SmashUp5,

        "IceCream1", AchievementCostants.IceCones1,
        "IceCream2", AchievementCostants.IceCones2,
        "IceCream3", AchievementCostants.IceCones3,

        "JollyJumper1", AchievementCostants.JollyJumper1,
        "JollyJumper2", AchievementCostants.JollyJumper2,
        "JollyJumper3", AchievementCostants.JollyJumper3,

        "HotPursuit", AchievementCostants.HotPursuit,
        "SecretAgent", AchievementCostants.SecretAgent,
        "SkyHigh", AchievementCostants.SkyHigh,

        "Military1", AchievementCostants.Military1,
        "Military2", AchievementCostants.Military2,
        "Military3", AchievementCostants.Military3,

        "SpeedTrap", AchievementCostants.SpeedTrap,
        "SafeTheForest", AchievementCostants.SafeTheForest,
        "RisingWaterLevels", AchievementCostants.RisingWaterLevels
    );

    void Awake()
    {
        earned = AchievementManager.getEarned();
        // Earned rows are listed in the reverse of the order getEarned returns.
        earned.Reverse();
        names = AchievementManager.getNonHiddenAchievements();
        hidden = AchievementManager.getHiddenAchievements();

        btns = new List<Button>();

        foreach (var x in earned)
        {
            string title, key, description;
            object variable = null;
            AchievementManager.getTitle(x, out key, out title);

            if(variables.TryGetValue(x, out variable))
            {
                // Shows only the highest earned tier. When getTitle gives a key that differs from
                // the id, the id's last character is read as the tier and the next tier is looked
                // up. For example, if "Vandal2" yields key "Vandal", the check looks for "Vandal3"
                // and skips this row if that id is earned. Such ids must end in a digit or
                // int.Parse throws, and tier 9 would look for suffix 10.
                if(key != x && AchievementManager.getEarned().Contains(key + (int.Parse(x.Substring(x.Length - 1, 1)) + 1)))
                {
                    continue;
                }

                description = String.Format((key + "_Description").l("Achievements"), variable);
            }
            else
            {
                // Same tier check as above; the two branches differ only in how the description is
                // built.
                if (key != x && AchievementManager.getEarned().Contains(key + (int.Parse(x.Substring(x.Length - 1, 1)) + 1)))
                {
                    continue;
                }

                description = (key + "_Description").l("Achievements");
            }

            // SetParent keeps the world transform by default, so scale and anchored position are
            // reset to match the parent's space.
            var element = (GameObject)Instantiate(AchievementUnLockedPrefab);
            element.transform.SetParent(transform);
            element.transform.localScale = Vector3.one;
            element.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
            var abtn = element.GetComponent<AchievementUIElement>();
            if (abtn != null)
            {
                abtn.setTitleAndText(title, description);
                abtn.setHeight();
                abtn.achUI = this;
                abtn.panelTop = panelTop;
                abtn.remembererBottom = remembererBottom;
                abtn.remembererTop = remembererTop;
                abtn.remembererTop2 = remembererTop2;

                // Badges are loaded from Resources under Badges/Small by achievement id; a missing
                // sprite leaves the prefab's own image.
                var sprite = Resources.Load<Sprite>("Badges/Small/" + x);
                if (sprite != null)
                {
                    abtn.setBadge(sprite);
                }
            }
            var btn = element.GetComponent<Button>();
            if (btn != null)
            {
                btns.Add(btn);
            }
        }
        foreach (var x in names)
        {
            // Earned ids are left out here, including lower tiers dropped by the tier check above.
            if (!earned.Contains(x))
            {
                string title, key, description;
                object variable = null;
                AchievementManager.getTitle(x, out key, out title);

                if (variables.TryGetValue(x, out variable))
                {
                    description = String.Format((key + "_Description").l("Achievements"), variable);
                }
                else
                {
                    description = (key + "_Description").l("Achievements");
                }

                // Stored progress for this achievement, passed to the row together with the coin
                // reward.
                long val = PlayerVault.GetLong("AchProgress." + x);

                var element = (GameObject)Instantiate(AchievementLockedPrefab);
                element.transform.SetParent(transform);
                element.transform.localScale = Vector3.one;
                element.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
                var abtn = element.GetComponent<AchievementUIElement>();
                if (abtn != null)
                {
                    abtn.setTitleAndText(title, description);
                    abtn.setCoins(AchievementManager.giveCoins(x), val);
                    abtn.setHeight();
                    abtn.achUI = this;
                    abtn.panelTop = panelTop;
                    abtn.remembererBottom = remembererBottom;
                    abtn.remembererTop = remembererTop;
                    abtn.remembererTop2 = remembererTop2;
                }
                var btn = element.GetComponent<Button>();
                if (btn != null)
                {
                    btns.Add(btn);
                }
            }
        }
        foreach (var x in hidden)
        {
            // Hidden rows never show their real title; all of them use the same hidden title text.
            string title = ("Hidden_Title").l("Achievements");
            string description;

            // The id's position in AchievementsToCars decides the car group. The markers are
            // tested from "Tank:" down to "Coupe:", so the first marker found at or before the id
            // wins. With markers laid out as Coupe, Pickup, IceTruck, Tank, an id between
            // "IceTruck:" and "Tank:" fails the Tank test and takes the IceTruck branch. An id
            // before all markers gets the generic hidden text.
            int cIndex = AchievementCostants.AchievementsToCars.IndexOf(x);
            if (cIndex >= AchievementCostants.AchievementsToCars.IndexOf("Tank:"))
            {
                if (PlayerVault.IsInSet("UnlockedCars", "Tank"))
                {
                    description = ("TankHidden_Description").l("Achievements");
                }
                else
                {
                    description = ("TankLockedHidden_Description").l("Achievements");
                }
            }
            else if (cIndex >= AchievementCostants.AchievementsToCars.IndexOf("IceTruck:"))
            {
                if (PlayerVault.IsInSet("UnlockedCars", "IceTruck"))
                {
                    description = ("IceHidden_Description").l("Achievements");
                }
                else
                {
                    description = ("IceLockedHidden_Description").l("Achievements");
                }
            }
            else if (cIndex >= AchievementCostants.AchievementsToCars.IndexOf("Pickup:"))
            {
                if (PlayerVault.IsInSet("UnlockedCars", "Pickup"))
                {
                    description = ("TNTHidden_Description").l("Achievements");
                }
                else
                {
                    description = ("TNTLockedHidden_Description").l("Achievements");
                }
            }
            else if (cIndex >= AchievementCostants.AchievementsToCars.IndexOf("Coupe:"))
            {
                if (PlayerVault.IsInSet("UnlockedCars", "Coupe"))
                {
                    description = ("CoupeHidden_Description").l("Achievements");
                }
                else
                {
                    description = ("CoupeLockedHidden_Description").l("Achievements");
                }
            }
            else
            {
                description = ("Hidden_Description").l("Achievements");
            }
			

            var element = (GameObject)Instantiate(AchievementLockedPrefab);
            element.transform.SetParent(transform);
            element.transform.localScale = Vector3.one;
            element.GetComponent<RectTransform>().anchoredPosition3D = Vector3.zero;
            var abtn = element.GetComponent<AchievementUIElement>();
            var btn = element.GetComponent<Button>();
            if (btn != null)
            {
                btns.Add(btn);
            }
            if (abtn != null)
            {
                abtn.setTitleAndText(title, description);
                abtn.setHeight();
                abtn.achUI = this;
                abtn.panelTop = panelTop;
                abtn.remembererBottom = remembererBottom;
                abtn.remembererTop = remembererTop;
                abtn.remembererTop2 = remembererTop2;
            }
        }

        numElements = btns.Count;

        // Builds a vertical chain in list order: earned, then locked, then hidden rows. Up and
        // down go to neighbouring rows, the first row's up goes to AchButton and the last row's
        // down goes to BackButton, while left always goes to BackButton and right to AchButton.
        for (int i = 0; i < numElements; i++)
        {
            var nav = btns[i].navigation;
            if (i != 0 && i != numElements - 1)
            {
                nav.selectOnUp = btns[i - 1];
                nav.selectOnDown = btns[i + 1];
            }
            else if (i == 0)
            {
                nav.selectOnDown = btns[1];
                nav.selectOnUp = AchButton;
            }
            else
            {
                nav.selectOnUp = btns[i - 1];
                nav.selectOnDown = BackButton;
            }

            nav.selectOnRight = AchButton;
            nav.selectOnLeft = BackButton;

            btns[i].navigation = nav;
        }

        var backnav = BackButton.navigation;
        backnav.selectOnRight = btns[3];
        backnav.selectOnUp = btns[0];
        BackButton.navigation = backnav;

        var achnav = AchButton.navigation;
        achnav.selectOnDown = btns[0];
        AchButton.navigation = achnav;

    }

    void Update()
    {
		// By operator precedence, the BackKeyHandled guard applies only to the pause control;
		// Escape or a released Action2 act even when it is set. Setting the flag marks the input
		// as consumed for other readers.
		if (Input.GetKeyUp(KeyCode.Escape) || InputManager.ActiveControllerDevice.Action2.WasReleased ||
			(InputManager.ActiveDevice.GetControl(InControl.InputControlType.Pause).WasReleased && !GameScene.BackKeyHandled))
        {
            GameScene.BackKeyHandled = true;
            MainMenu.Instance.OnAchievementPressed();
        }
    }
    

    /// <summary>
    /// Returns the list itself, so callers see and can change the same buttons that Awake built, in
    /// row order.
    /// </summary>
    public List<Button> getButtons()
    {
        return btns;
    }

}
