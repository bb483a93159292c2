// Stand-in for Risk of Rain 2's interactables, spawning, equipment, wards, projectiles and scene exits.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    public class DirectorPlacementRule
    {
        public enum PlacementMode
        {
            Direct
        }

        public PlacementMode placementMode;
        public Vector3 position;
    }

    public class Xoroshiro128Plus
    {
        public readonly ulong seed;

        public Xoroshiro128Plus(ulong seed)
        {
            this.seed = seed;
        }
    }

    public class DirectorSpawnRequest
    {
        public SpawnCard spawnCard;
        public DirectorPlacementRule placementRule;
        public Xoroshiro128Plus rng;

        public DirectorSpawnRequest(SpawnCard spawnCard, DirectorPlacementRule placementRule, Xoroshiro128Plus rng)
        {
            this.spawnCard = spawnCard;
            this.placementRule = placementRule;
            this.rng = rng;
        }
    }

    // Spawns are recorded and printed.
    public class SpawnCard : ScriptableObject
    {
        public static readonly List<(string card, Vector3 position)> spawned = new List<(string, Vector3)>();

        public void DoSpawn(Vector3 position, Quaternion rotation, DirectorSpawnRequest directorSpawnRequest)
        {
            spawned.Add((name, position));
            System.Console.WriteLine("Spawn " + name + " at " + position);
        }
    }

    public class PickupDropletController : MonoBehaviour
    {
        public static readonly List<(PickupIndex pickupIndex, Vector3 position, Vector3 velocity)> droplets = new List<(PickupIndex, Vector3, Vector3)>();

        /// <summary>
        /// Only recorded and printed in this stub, after any hooks have run; the game spawns a
        /// droplet object that flies out and lands as a pickup.
        /// </summary>
        public static void CreatePickupDroplet(PickupIndex pickupIndex, Vector3 position, Vector3 velocity) =>
            On.Chain.Run(On.RoR2.PickupDropletController.CreatePickupDroplet, pickupIndex, position, velocity, (p, at, v) =>
            {
                droplets.Add((p, at, v));
                System.Console.WriteLine("Droplet of pickup " + p.value + " at " + at);
            });
    }

    public class GenericPickupController : MonoBehaviour
    {
        public PickupIndex pickupIndex;
    }

    public class InputBankTest : MonoBehaviour
    {
        public Vector3 aimOrigin;
        public Vector3 aimDirection = Vector3.forward;
    }

    public class EquipmentSlot : MonoBehaviour
    {
        InputBankTest inputBank;
        CharacterBody characterBody;

        void Awake()
        {
            inputBank = GetComponent<InputBankTest>();
            characterBody = GetComponent<CharacterBody>();
        }

        public EquipmentIndex equipmentIndex => characterBody.inventory ? characterBody.inventory.GetEquipmentIndex() : EquipmentIndex.None;

        /// <summary>
        /// Unlike the game, which acts only while the slot has a charge in stock, this stub runs
        /// the action on every call and returns its result.
        /// </summary>
        public bool ExecuteIfReady() => PerformEquipmentAction(equipmentIndex);

        /// <summary>
        /// The unhooked action here has no effect and succeeds for any equipment but None, where
        /// the game's runs the equipment's effect and can fail.
        /// </summary>
        bool PerformEquipmentAction(EquipmentIndex equipmentIndex) =>
            On.Chain.Run(On.RoR2.EquipmentSlot.PerformEquipmentAction, this, equipmentIndex, (self, e) => e != EquipmentIndex.None);

        Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);

        // The pickup nearest the aim within the angle and distance; nothing blocks the line of sight.
        GenericPickupController FindPickupController(Ray aimRay, float maxAngle, float maxDistance, bool requireLoS, bool requireTransmutable) =>
            FindObjectsOfType<GenericPickupController>()
                .Where(p => Vector3.Distance(p.transform.position, aimRay.origin) <= maxDistance && Vector3.Angle(aimRay.direction, p.transform.position - aimRay.origin) <= maxAngle)
                .OrderBy(p => Vector3.Angle(aimRay.direction, p.transform.position - aimRay.origin))
                .FirstOrDefault();
    }

    public class BuffWard : MonoBehaviour
    {
        public BuffIndex buffType;
        public float buffDuration;
        public bool floorWard;
        public bool expires;
        public float expireDuration;
        TeamFilter teamFilter;

        void Awake()
        {
            teamFilter = GetComponent<TeamFilter>();
        }

        /// <summary>
        /// This stub never buffs anyone, having no update loop, unlike the game's ward, which keeps
        /// buffing team members inside its radius.
        /// </summary>
        void OnEnable() => On.Chain.Run(On.RoR2.BuffWard.OnEnable, this, self => { });
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public CostTypeIndex costType;
        public int cost;
        public bool available = true;
        public GameObject lockGameObject;
    }

    public class ShopTerminalBehavior : MonoBehaviour
    {
        public PickupIndex pickupIndex = PickupIndex.none;
        public bool hidden;
        public bool hasBeenPurchased;

        public void SetPickupIndex(PickupIndex newPickupIndex, bool newHidden = false) =>
            On.Chain.Run(On.RoR2.ShopTerminalBehavior.SetPickupIndex, this, newPickupIndex, newHidden, (self, p, h) =>
            {
                self.pickupIndex = p;
                self.hidden = h;
            });

        public void SetNoPickup() => On.Chain.Run(On.RoR2.ShopTerminalBehavior.SetNoPickup, this, self => self.pickupIndex = PickupIndex.none);

        public void SetHasBeenPurchased(bool newHasBeenPurchased) =>
            On.Chain.Run(On.RoR2.ShopTerminalBehavior.SetHasBeenPurchased, this, newHasBeenPurchased, (self, b) => self.hasBeenPurchased = b);
    }

    public class Interactor : MonoBehaviour
    {
    }

    public class PickupPickerController : MonoBehaviour
    {
        public struct Option
        {
            public PickupIndex pickupIndex;
            public bool available;
        }

        public Option[] options = new Option[0];

        // The game's own choice of options is not modelled: the options stay as they are.
        public void SetOptionsFromInteractor(Interactor activator) => On.Chain.Run(On.RoR2.PickupPickerController.SetOptionsFromInteractor, this, activator, (self, a) => { });

        public void SetOptionsServer(Option[] newOptions) => options = newOptions;
    }

    public class BazaarController : MonoBehaviour
    {
        void Start() => On.Chain.Run(On.RoR2.BazaarController.Start, this, self => { });

        void Update() => On.Chain.Run(On.RoR2.BazaarController.Update, this, self => { });

        void OnDestroy() => On.Chain.Run(On.RoR2.BazaarController.OnDestroy, this, self => { });
    }

    // Scene exits are recorded and printed; no scene loads.
    public class SceneExitController : MonoBehaviour
    {
        public static readonly List<string> exits = new List<string>();

        public bool useRunNextStageScene = true;
        public SceneDef destinationScene;

        public void Begin() => On.Chain.Run(On.RoR2.SceneExitController.Begin, this, self =>
        {
            string scene = self.useRunNextStageScene || !self.destinationScene ? "next stage" : self.destinationScene.cachedName;
            exits.Add(scene);
            System.Console.WriteLine("Scene exit to " + scene);
        });
    }
}

namespace RoR2.Projectile
{
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;

        /// <summary>
        /// Nothing moves in this stub: the game's projectile is sent forward at desiredForwardSpeed
        /// and destroyed once lifetime has passed.
        /// </summary>
        void Start() => On.Chain.Run(On.RoR2.Projectile.ProjectileSimple.Start, this, self => { });
    }
}

namespace RoR2.UI
{
    public class HUD
    {
    }
}

namespace RoR2.Items
{
    public class BaseItemBodyBehavior
    {
    }
}

namespace RoR2.Orbs
{
    public class OrbManager
    {
    }
}

namespace RoR2.ExpansionManagement
{
    public class ExpansionDef
    {
    }
}

namespace EntityStates.Missions.Arena.NullWard
{
    public class Active
    {
        public void OnEnter() => On.Chain.Run(On.EntityStates.Missions.Arena.NullWard.Active.OnEnter, this, self => { });

        public void OnExit() => On.Chain.Run(On.EntityStates.Missions.Arena.NullWard.Active.OnExit, this, self => { });
    }
}

namespace EntityStates.NewtMonster
{
    public class SpawnState
    {
        public void OnEnter() => On.Chain.Run(On.EntityStates.NewtMonster.SpawnState.OnEnter, this, self => { });
    }
}
