/*
 * Tracks one voxel cell: its position, its palette color index and the GameObject that shows it.
 * SetColor hides the object for color 0 and otherwise swaps in the shared mesh that
 * Main.PrepareColors painted for that index.
 */
using BraraVan.Base;
using UnityEngine;

namespace BraraVan
{
    public class Raxel
    {
        public static Mesh[] meshes { get; set; }

        public Position3 pos { get; private set; }
        public int color { get; private set; }
        public GameObject go { get; private set; }
        private MeshFilter mf;

        public Raxel(Position3 pos, GameObject go)
        {
            // -1 matches no palette index, so the first SetColor always takes effect.
            color = -1;
            this.pos = pos;
            this.go = go;
            mf = go.GetComponent<MeshFilter>();
        }

        public void SetColor(int newCol)
        {
            if (color == newCol) return;
            // Leaving color 0 shows the object again before the new mesh is set.
            if (color == 0) go.SetActive(true);
            color = newCol;
            if (newCol == 0)
            {
                go.SetActive(false);
            }
            else
            {
                mf.sharedMesh = meshes[color];
            }
        }
    }
}
