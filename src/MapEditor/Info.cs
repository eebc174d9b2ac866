/*
 * Each frame rebuilds a status line with the map coordinates under the pointer and the liquid in
 * that block. It reuses one StringBuilder that is emptied at the start of every frame.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace MapEditor
{
    public class Info : MonoBehaviour
    {
        public Text text;

        StringBuilder sb;

        void Start()
        {
            sb = new StringBuilder();
        }

        void Update()
        {
            sb.Length = 0;

            // While the pointer is over a UI object nothing is appended, so the text is shown
            // empty.
            if (!UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
            {
                Vector2i planetCoords = Planet.Instance.GetPlanetCoordinates();
                Vector2i mapCoords = MapEditorManager.Instance.map.GetMapCoordinates(planetCoords);
                MapBlockData block = MapEditorManager.Instance.map.GetMapBlockData(planetCoords);

                sb.Append("Map  ");
                sb.Append("(");
                sb.Append(mapCoords.x);
                sb.Append(", ");
                sb.Append(mapCoords.y);
                sb.Append(")  ");
                sb.Append("liquid: ");
                // With no liquid only the liquid value is printed; otherwise its mass comes first,
                // then the liquid.
                if (block.liquid == LiquidID.None)
                {
                    sb.Append(block.liquid);
                } else
                {
                    sb.Append(block.liquidMass);
                    sb.Append(" ");
                    sb.Append(block.liquid);
                }
            }

            text.text = sb.ToString();
        }
    }
}
