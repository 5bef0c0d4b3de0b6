/*
 * Spawns a shape from PlusDraw.Piece at a point, rotated toward a direction in the y–z plane. Each
 * Update moves its size from one value toward another while shrinking and fading it, then destroys
 * the material and the object.
 */
using UnityEngine;

namespace StickFightPlus
{
    /// <summary>
    /// A flat shape that grows and fades where a hit lands.
    /// </summary>
    public sealed class PlusFlash : MonoBehaviour
    {
        private float t;
        private float life;
        private float from;
        private float to;
        private Material mat;
        private Color start;

        public static void Spawn(string shape, Vector3 at, Vector3 up, float from, float to, float life,
            Material mat, int layer)
            => Spawn(shape, at, up, from, to, life, mat, layer, Vector3.forward);

        public static void Spawn(string shape, Vector3 at, Vector3 up, float from, float to, float life,
            Material mat, int layer, Vector3 dir)
        {
            var go = PlusDraw.Piece(shape, mat, layer);
            at.x -= 0.1f;
            go.transform.position = at;
            // Pitch comes from dir's y and z only. The default forward gives 0.
            float pitch = Mathf.Atan2(dir.y, dir.z) * Mathf.Rad2Deg;
            go.transform.rotation = Quaternion.LookRotation(-Vector3.right, Vector3.up)
                                    * Quaternion.Euler(0f, 0f, pitch);
            go.transform.localScale = Vector3.one * from;
            var f = go.AddComponent<PlusFlash>();
            // The floor of .05 keeps t / life defined when a zero or negative life is passed.
            f.from = from; f.to = to; f.life = Mathf.Max(life, .05f);
            f.mat = mat; f.start = mat ? mat.color : Color.white;
        }

        private void Update()
        {
            t += Time.deltaTime;
            float k = Mathf.Clamp01(t / life);
            // The square term pulls size to 0 at the end. From 1 to 3, at k = .5 this gives 2 ×
            // .75 = 1.5.
            float s = Mathf.Lerp(from, to, k) * (1f - k * k);
            transform.localScale = new Vector3(s, s, s);
            if (mat && mat.HasProperty("_Color"))
            {
                var c = start;
                c.a = 1f - k;
                mat.color = c;
            }
            if (k >= 1f)
            {
                // The material passed to Spawn is destroyed here, so each flash needs its own.
                if (mat) Destroy(mat);
                Destroy(gameObject);
            }
        }
    }
}
