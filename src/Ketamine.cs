/*
 * Defines a tier-2 item and a stackable buff: each kill by a holder has a 50% roll to add a buff
 * stack, which slows simple projectiles as they start and boosts the first player's movement.
 * Awake registers the item, buff and text, subscribes to global death events and wraps
 * ProjectileSimple.Start. The death handler stacks and refreshes the buff and sets a shared
 * countdown. RaiseBaseStats and RestoreBaseStats then apply or undo the mobility change, guarded
 * by the statsAdjusted flag and the saved factors. Update ticks the countdown each frame and
 * undoes the change once it runs out or the buff is gone.
 */
using BepInEx;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Orbs;
using System.Linq.Expressions;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;


namespace ExamplePlugin
{
    [BepInDependency("com.bepis.r2api")]
    [BepInPlugin("WeltaVan.Ketamine", "Ketamine", "1.0.0")]
    [R2APISubmoduleDependency(nameof(ItemAPI), nameof(ItemDropAPI), nameof(LanguageAPI), nameof(BuffAPI))]


    internal class Ketamine : BaseUnityPlugin
    {
         /// <summary>
         /// Seconds left in the current buff window; set on each successful roll and reduced in
         /// Update.
         /// </summary>
         private float countdown = 0;
           /// <summary>
           /// Set to 1 on the first kill by an item holder; until then the projectile hook,
           /// RaiseBaseStats and Update do nothing.
           /// </summary>
           private int started = 0;
        /// <summary>
        /// 1 while the saved factors below are applied to the body, so each raise or undo happens
        /// only once per window.
        /// </summary>
        private int statsAdjusted = 0;
        /// <summary>
        /// Factors last applied to the body, kept so RestoreBaseStats can divide and subtract
        /// exactly what was added; reset to 1, 0 and 1 after undoing.
        /// </summary>
        private float SavedbaseMovespeed = 0;
        private int SavedbaseJumpCount = 0;
        private float SavedbaseJumpPower = 0;


        public const string PluginGUID = "WeltaVan." + PluginName;
        public const string PluginAuthor = "WeltaVan";
        public const string PluginName = "Ketamine";
        public const string PluginVersion = "1.0.0";

      
        private static ItemDef myItemDef2;
        private BuffDef myItemBuff2;
        


        public void Awake()
        {
            Log.Init(Logger);
            
            


            myItemDef2 = ScriptableObject.CreateInstance<ItemDef>();
            myItemBuff2 = ScriptableObject.CreateInstance<BuffDef>();
            myItemDef2.name = PluginName;
            myItemDef2.nameToken = "EXAMPLE_Ketamine_Name";
            myItemDef2.pickupToken = "EXAMPLE_Ketamine_PICKUP";
            myItemDef2.descriptionToken = "EXAMPLE_Ketamine_DESC";
            myItemDef2.loreToken = "EXAMPLE_Ketamine_LORE";

            myItemBuff2.buffColor = Color.red;
            myItemBuff2.canStack = true;
            myItemBuff2.isDebuff = false;
            myItemBuff2.name = "KetamineBuff";

            myItemDef2.tier = ItemTier.Tier2;

            // Load in our item icon.
            myItemDef2.pickupIconSprite = Resources.Load<Sprite>("Textures/MiscIcons/texMysteryIcon");
            myItemDef2.pickupModelPrefab = Resources.Load<GameObject>("Prefabs/PickupModels/PickupMystery");

            myItemDef2.canRemove = true;
            myItemDef2.hidden = false;

            AddTokens();
            var displayRules = new ItemDisplayRuleDict(null);


            // Then finally add it to R2API
            ItemAPI.Add(new CustomItem(myItemDef2, displayRules));
            BuffAPI.Add(new CustomBuff(myItemBuff2));
           
            

            GlobalEventManager.onCharacterDeathGlobal += GlobalEventManager_onCharacterDeathGlobal;

            

            // The scaling runs before the original Start for every ProjectileSimple, whoever fired
            // it.
            On.RoR2.Projectile.ProjectileSimple.Start += (orig, self) =>
              {
                  ProjectileSpeedReduc(self);
                  orig(self);
              };

            

            Log.LogInfo("Awake done.");



}

        private void ProjectileSpeedReduc(ProjectileSimple self)
        {
            if (started == 1 && PlayerCharacterMasterController.instances.Count > 0)
            {
                var body = PlayerCharacterMasterController.instances[0].body;
                if (body && body.inventory.GetItemCount(myItemDef2.itemIndex) > 0)
                {

                    

                    // With 4 buff stacks, speed becomes 0.88 of its value and lifetime 1.12 times;
                    // stacks are capped at 10 when re-added, so speed drops by at most 30%.
                    self.desiredForwardSpeed *= (1f - 0.03f * body.GetBuffCount(myItemBuff2));
                    self.lifetime *= (1f + 0.03f * body.GetBuffCount(myItemBuff2));
                }

            }
            
        }

        private void GlobalEventManager_onCharacterDeathGlobal(DamageReport report)
        {
           
            // Only kills with an attacker body can roll.
            if (!report.attacker || !report.attackerBody)
                return;

            

            var body = report.attackerBody;
           
            if (body.inventory)
            {
               
                int itemCount = body.inventory.GetItemCount(myItemDef2.itemIndex);

                if (itemCount > 0)
                {
                    if (started == 0)
                    {
                        started = 1;
                    }
                    


                    // Util.CheckRoll takes a percentage and the master, so the master's luck can
                    // shift the 50% chance.
                    if (Util.CheckRoll(50, body.master))
                    {
                     

                        body.AddTimedBuff(myItemBuff2, 5);

                        // Read after adding, so the count includes the new stack; 3 existing
                        // stacks give 4.
                        var count = body.GetBuffCount(myItemBuff2);

                        // All stacks are cleared and re-added so each one gets the fresh duration,
                        // with the third argument capping them at 10; one item gives 15s, two give
                        // 25s.
                        body.ClearTimedBuffs(myItemBuff2);
                        
                        for (int i = 0; i < count; i++)
                        {


                            body.AddTimedBuff(myItemBuff2, (5+ (itemCount * 10)), 10);
                        }
                        countdown = 5 + (itemCount * 10);


                        // A second or later stack undoes the old mobility change and reapplies it
                        // for the new count; the first stack only raises.
                        if (count > 1)
                            RestoreBaseStats(1);
                        else
                        {
                            
                            RaiseBaseStats();
                          
                           
                        }

                    }




                }
            }
        }

        private void RestoreBaseStats(int calc)
        {

            // Acts on the first player's body, not on the killer passed to the death handler.
            var body = PlayerCharacterMasterController.instances[0].body;

            if (statsAdjusted == 1)
            {
                // Dividing by the saved factor reverses the multiplication in RaiseBaseStats: 7 ×
                // 1.2 = 8.4, and 8.4 / 1.2 gives 7 again.
                body.baseMoveSpeed /= SavedbaseMovespeed;
                body.baseJumpCount -= SavedbaseJumpCount;
                body.baseJumpPower /= SavedbaseJumpPower;
                SavedbaseMovespeed = 1;
                SavedbaseJumpCount = 0;
                SavedbaseJumpPower = 1;

                // Recalculates so the restored base values reach the body's current stats.
                body.RecalculateStats();

                statsAdjusted = 0;
            }


            // With calc 1 the change is reapplied for the current stack count; Update passes 0 to
            // only undo.
            if (calc == 1)
            {

                
                RaiseBaseStats();
               


            }



        }

        private void RaiseBaseStats()
        {
            if (started == 1)
            {
                var body = PlayerCharacterMasterController.instances[0].body;
                // The statsAdjusted check stops a second raise from stacking on one already
                // applied.
                if (body.HasBuff(myItemBuff2) && statsAdjusted == 0)
                {
                    // Factor is 1 + 0.05 × stacks × (0.5 + 0.5 × items): 4 stacks and 1 item give
                    // 1.2, and 4 stacks with 2 items give 1.3.
                    SavedbaseMovespeed = 1f + (0.05f * body.GetBuffCount(myItemBuff2) * (0.5f + body.inventory.GetItemCount(myItemDef2.itemIndex) * 0.5f));
                    // Stacks / 4 is integer division, so fewer than 4 stacks add no jumps; 4
                    // stacks with 1 item give 1 × 1.0 = 1 jump, and 8 stacks with 2 items round 2
                    // × 1.34 up to 3.
                    SavedbaseJumpCount = Mathf.RoundToInt(body.GetBuffCount(myItemBuff2) / 4 * (0.66f + body.inventory.GetItemCount(myItemDef2.itemIndex) * 0.34f));
                    SavedbaseJumpPower = 1f + (0.05f * body.GetBuffCount(myItemBuff2) * (0.5f + body.inventory.GetItemCount(myItemDef2.itemIndex) * 0.5f));


                    // Applies the same values saved above, so the undo matches them.
                    body.baseMoveSpeed *= 1f + (0.05f * body.GetBuffCount(myItemBuff2) * (0.5f + body.inventory.GetItemCount(myItemDef2.itemIndex) * 0.5f));
                    body.baseJumpCount += Mathf.RoundToInt(body.GetBuffCount(myItemBuff2) / 4 * (0.66f + body.inventory.GetItemCount(myItemDef2.itemIndex) * 0.34f));
                    body.baseJumpPower *= 1f + (0.05f * body.GetBuffCount(myItemBuff2) * (0.5f + body.inventory.GetItemCount(myItemDef2.itemIndex) * 0.5f));

                    statsAdjusted = 1;
                }

                
                    

               




            }

        }








        private void AddTokens()
        {
       
            // Strings for the tokens set in Awake; the keys must match them exactly.
            LanguageAPI.Add("EXAMPLE_Ketamine_Name", PluginName);
            LanguageAPI.Add("EXAMPLE_Ketamine_PICKUP", "50% chance on kill to Reduce the speed of most projectiles and increases mobility");
            LanguageAPI.Add("EXAMPLE_Ketamine_DESC", "50% chance on kill to reduce the speed of most projectiles by <style=cIsUtility>3%</style>" +
                "  for 15s <style=cStack>(+10s per stack)</style> (30% max reduction). Also drastically increases mobility. ");
            LanguageAPI.Add("EXAMPLE_Ketamine_LORE", "Taking lots of ketamine is hard to control.");
        }





        //Buff Removal
        private void Update()
        {
            
            


            // Runs only after the first qualifying kill and while the first player has a body.
            if (started == 1 && PlayerCharacterMasterController.instances.Count > 0 && PlayerCharacterMasterController.instances[0].body)
            {

                var body = PlayerCharacterMasterController.instances[0].body;
                // Once the window has run out, buffs are cleared every frame, but the
                // statsAdjusted flag lets the stat undo happen only once.
                if (countdown < 0)
                {
                    body.ClearTimedBuffs(myItemBuff2);
                    RestoreBaseStats(0);
                }
                else
                {
                    // Unscaled time counts at real speed whatever the game's time scale is.
                    countdown -= Time.unscaledDeltaTime;
                    // If the buff ends before the countdown does, the stats are undone at once.
                    if (!body.HasBuff(myItemBuff2) && countdown > 0)
                    {
                        RestoreBaseStats(0);
                    }


                }
               
            }


            // F3 only logs the player body's position, returning early when there is no player or
            // body object.
            if (Input.GetKeyDown(KeyCode.F3))
            {
                if (PlayerCharacterMasterController.instances.Count == 0 || !PlayerCharacterMasterController.instances[0].master.GetBodyObject()) return;
                var transform = PlayerCharacterMasterController.instances[0].master.GetBodyObject().transform;
                
                Log.LogInfo($"Player pressed F3. Spawning our custom item at coordinates {transform.position}");

            }

        }



    }
}
