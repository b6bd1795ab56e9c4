/*
 * Spawns and runs a timed circular zone. CreateAt builds a root object with this component, a
 * point light, a flat disc, a line ring and four pillars, all tinted by style. Update then ticks
 * once a second until EndTime. The heal style heals the local player inside Radius, and every
 * other style value runs DamageTick on hostile characters in range that this client owns. All
 * visuals are children of the root, so destroying it at expiry removes them too.
 */
using UnityEngine;

namespace ObleDor
{
    /// <summary>
    /// Elemental sanctuary zone placed by the Cleric and owned entirely by the local player's game client.
    /// The healing style restores the local player while in range.
    /// Other styles damage hostile enemies with the corresponding elemental damage type.
    /// </summary>
    public class SanctuaryZone : MonoBehaviour
    {
        /// <summary>
        /// AmountPerTick is both the heal amount and the damage amount, applied once per second, so
        /// the default 5 gives 5 per second.
        /// </summary>
        public float Radius=6f,EndTime,AmountPerTick=5f;
        public int Style;
        public const int StyleHeal=0;
        public const int StylePoison=1;
        public const int StyleFire=2;
        public const int StyleFrost=3;
        public const int StyleLightning=4;
        private float _nextTick;
        private Transform _pillars;

        /// <summary>
        /// A duration of 0 or less makes the zone destroy itself on its first Update.
        /// </summary>
        public static void CreateAt(Vector3 position,float radius,float duration,float amountPerTick,int style=StyleHeal)
        {
            GameObject root=new GameObject("cdv_sanctuary");
            root.transform.position=position;
            SanctuaryZone zone=root.AddComponent<SanctuaryZone>();
            zone.Radius=radius;
            zone.EndTime=Time.time+duration;
            zone.AmountPerTick=amountPerTick;
            zone.Style=style;
            // Style values outside 1 to 4 get the same warm tint as healing.
            Color tint=style==StyleLightning?new Color(1f,0.95f,0.45f)
                :style==StyleFrost?new Color(0.55f,0.8f,1f)
                :style==StyleFire?new Color(1f,0.55f,0.25f)
                :style==StylePoison?new Color(0.55f,1f,0.4f)
                :new Color(1f,0.9f,0.5f);
            GameObject lightObject=new GameObject("cdv_sanctuary_light");
            lightObject.transform.SetParent(root.transform,false);
            // The light is raised 1 m, and its range matches the zone radius.
            lightObject.transform.localPosition=Vector3.up*1f;
            Light light=lightObject.AddComponent<Light>();
            light.type=LightType.Point;
            light.color=tint;
            light.range=radius;
            light.intensity=1f;
            light.shadows=LightShadows.None;
            CreateDisc(root,radius,tint);
            CreateRing(root,radius,tint);
            GameObject pillars=new GameObject("cdv_sanctuary_pillars");
            pillars.transform.SetParent(root.transform,false);
            zone._pillars=pillars.transform;
            for (int i=0;i<4;i++)
            {
                // Quarter turns place the pillars at 0°, 90°, 180° and 270° on the rim. With
                // radius 6 they sit near (6,0,0), (0,0,6), (-6,0,0) and (0,0,-6) relative to the
                // root.
                float angle=i*Mathf.PI*0.5f;
                CreatePillar(pillars,new Vector3(Mathf.Cos(angle)*radius,0f,Mathf.Sin(angle)*radius),tint);
            }
        }

        private static void CreatePillar(GameObject parent,Vector3 localPos,Color tint)
        {
            GameObject pillar=GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            // DestroyImmediate removes the primitive's collider at once, so the pillar has no
            // physical collision.
            Object.DestroyImmediate(pillar.GetComponent<Collider>());
            pillar.name="cdv_sanctuary_pillar";
            pillar.transform.SetParent(parent.transform,false);
            // Unity's cylinder is 2 units tall, so a y scale of 1.4 makes it 2.8 high, and raising
            // it by 1.4 puts its base at ground level.
            pillar.transform.localPosition=localPos+new Vector3(0f,1.4f,0f);
            pillar.transform.localScale=new Vector3(0.18f,1.4f,0.18f);
            MeshRenderer renderer=pillar.GetComponent<MeshRenderer>();
            renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows=false;
            Shader shader=Shader.Find("Sprites/Default");
            // Falls back to the Standard shader if Sprites/Default is not found.
            Material material=shader!=null?new Material(shader):new Material(Shader.Find("Standard"));
            material.color=new Color(tint.r,tint.g,tint.b,0.5f);
            renderer.material=material;
        }

        private static void CreateDisc(GameObject parent,float radius,Color tint)
        {
            GameObject disc=GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            Object.DestroyImmediate(disc.GetComponent<Collider>());
            disc.name="cdv_sanctuary_disc";
            disc.transform.SetParent(parent.transform,false);
            disc.transform.localPosition=new Vector3(0f,0.06f,0f);
            // The cylinder's diameter is 1, so scaling x and z by twice the radius makes the disc
            // cover the zone exactly. A y scale of 0.01 flattens it to 0.02 high.
            disc.transform.localScale=new Vector3(radius*2f,0.01f,radius*2f);
            MeshRenderer renderer=disc.GetComponent<MeshRenderer>();
            renderer.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows=false;
            Shader shader=Shader.Find("Sprites/Default");
            Material material=shader!=null?new Material(shader):new Material(Shader.Find("Standard"));
            material.color=new Color(tint.r,tint.g,tint.b,0.1f);
            renderer.material=material;
        }

        private static void CreateRing(GameObject parent,float radius,Color tint)
        {
            GameObject ringObject=new GameObject("cdv_sanctuary_ring");
            ringObject.transform.SetParent(parent.transform,false);
            ringObject.transform.localPosition=new Vector3(0f,0.45f,0f);
            LineRenderer line=ringObject.AddComponent<LineRenderer>();
            line.useWorldSpace=false;
            line.loop=true;
            // 48 points give 7.5° steps, and loop joins the last point back to the first. Local
            // space keeps the ring centred on the root.
            line.positionCount=48;
            for (int i=0;i<line.positionCount;i++)
            {
                float angle=i*Mathf.PI*2f/line.positionCount;
                line.SetPosition(i,new Vector3(Mathf.Cos(angle)*radius,0f,Mathf.Sin(angle)*radius));
            }
            line.startWidth=0.25f;
            line.endWidth=0.25f;
            line.shadowCastingMode=UnityEngine.Rendering.ShadowCastingMode.Off;
            line.receiveShadows=false;
            Shader shader=Shader.Find("Sprites/Default");
            // Without the shader, the line keeps its default material.
            if (shader!=null) line.material=new Material(shader);
            Color ringColor=new Color(tint.r,tint.g,tint.b,0.85f);
            line.startColor=ringColor;
            line.endColor=ringColor;
        }

        private void Update()
        {
            if (Time.time>EndTime)
            {
                Destroy(gameObject);
                return;
            }
            // Every frame, the pillar group turns 20° per second around the root, separately from
            // the one-second tick.
            if (_pillars!=null) _pillars.Rotate(0f,20f*Time.deltaTime,0f);
            if (Time.time<_nextTick) return;
            _nextTick=Time.time+1f;
            // Every non-heal style goes to DamageTick and skips the healing below.
            if (Style!=StyleHeal)
            {
                DamageTick();
                return;
            }
            Player player=Player.m_localPlayer;
            if (player==null || player.IsDead()) return;
            // Only the local player is checked, so this client heals no other player.
            if (Vector3.Distance(player.transform.position,transform.position)>Radius) return;
            player.Heal(AmountPerTick,true);
            Effects.PlayLocalScaled(player.transform.position,0.7f,5f,"vfx_Potion_health_medium");
        }

        /// <summary>Damage every hostile character owned by this client's authority in range.</summary>
        private void DamageTick()
        {
            foreach (Character character in Character.GetAllCharacters())
            {
                if (character==null || character.IsPlayer() || character.IsTamed() || character.IsDead()) continue;
                // Player-faction characters are also spared, on top of the player and tamed
                // checks.
                if (character.GetFaction()==Character.Faction.Players) continue;
                if (Vector3.Distance(character.transform.position,transform.position)>Radius) continue;
                ZNetView view=character.GetComponent<ZNetView>();
                // A character is hit only when it has a valid view that this client owns, so only
                // the owning client damages it. Characters without a view are skipped.
                if (view==null || !view.IsValid() || !view.IsOwner()) continue;
                HitData hit=new HitData();
                switch (Style)
                {
                    case StyleFire: hit.m_damage.m_fire=AmountPerTick; break;
                    case StyleFrost: hit.m_damage.m_frost=AmountPerTick; break;
                    case StyleLightning: hit.m_damage.m_lightning=AmountPerTick; break;
                    // Poison covers StylePoison and any other non-heal value.
                    default: hit.m_damage.m_poison=AmountPerTick; break;
                }
                hit.m_point=character.transform.position;
                character.Damage(hit);
            }
        }
    }
}
