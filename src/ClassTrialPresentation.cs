/*
 * Two Unity components for trial objects. One makes a seal gently swell and brighten on a sine
 * wave every frame. The other drives an echo creature toward one assigned player during physics
 * steps. The pursuit does nothing until Initialize supplies a target and caches its sibling
 * components, and it only runs on the instance that owns the network object.
 */
using UnityEngine;

namespace ObleDor
{
    /// <summary>Small continuous pulse of scale and light for trial seals.</summary>
    internal sealed class ClassTrialSealPulse : MonoBehaviour
    {
        private Light _light;

        private void Awake() => _light = GetComponent<Light>();

        private void Update()
        {
            // Shifts the sine into 0..1 with a period of about 2.99 s (2π/2.1). At the trough the
            // scale is 1.0 and the intensity 0.9; at the peak they are 1.018 and 1.55.
            float pulse = (Mathf.Sin(Time.time * 2.1f) + 1f) / 2f;
            transform.localScale = Vector3.one * (1f + pulse * 0.018f);
            if (_light != null) _light.intensity = 0.9f + pulse * 0.65f;
        }
    }

    /// <summary>Gives Trial Echoes one target player and a steady approach towards it.</summary>
    internal sealed class ClassTrialEchoPursuit : MonoBehaviour
    {
        private const float StopDistance = 2.15f;
        private const float MoveSpeed = 3.6f;
        private Player _target;
        private Character _character;
        private MonsterAI _ai;
        private ZNetView _nview;
        private Rigidbody _body;

        /// <summary>
        /// Must be called after the component is added. Until then every field is null and
        /// FixedUpdate returns at once.
        /// </summary>
        public void Initialize(Player target)
        {
            _target = target;
            _character = GetComponent<Character>();
            _ai = GetComponent<MonsterAI>();
            _nview = GetComponent<ZNetView>();
            _body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            // Restricting movement to the network owner leaves a single instance in control of
            // position and targeting.
            if (_target == null || _target.IsDead() || _character == null || _character.IsDead() ||
                _ai == null || _nview == null || !_nview.IsValid() || !_nview.IsOwner()) return;

            _ai.m_targetCreature = _target;
            _ai.SetAlerted(true);
            Vector3 route = _target.transform.position - transform.position;
            route.y = 0f;
            float distance = route.magnitude;
            // Stops 2.15 units short on the horizontal plane, and while an attack plays. The 0.01
            // test also keeps the division below from using a near-zero length.
            if (distance <= StopDistance || distance < 0.01f || _character.InAttack()) return;

            Vector3 direction = route / distance;
            _character.SetRun(true);
            _character.SetMoveDir(direction);
            transform.rotation = Quaternion.RotateTowards(
                transform.rotation, Quaternion.LookRotation(direction), 540f * Time.fixedDeltaTime);
            if (_body != null)
            {
                // The clamp keeps the step from crossing the stop ring. For example, at 2.2 units
                // with a 0.02 s step, 3.6 × 0.02 = 0.072 is cut to 0.05.
                float traveled = Mathf.Min(MoveSpeed * Time.fixedDeltaTime, distance - StopDistance);
                _body.MovePosition(_body.position + direction * traveled);
            }
            else transform.position += direction * MoveSpeed * Time.fixedDeltaTime;
        }
    }
}
