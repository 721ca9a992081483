/*
 * Sizes a grid-layout content container to fit its children. It takes the first child's rect as
 * the cell template and stretches cells across the container's other axis. It then grows the
 * container along the grid's start axis to hold every child, clamps the cell size to optional
 * limits, and finally enables the grid.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Use this as a content container for a ScrollRect to autoadjust its height according to its children
/// </summary>
public class IAPContainer : MonoBehaviour
{
    public int maxCellSizeX;
    public int maxCellSizeY;

    IEnumerator Start()
    {
        var rectTrans = GetComponent<RectTransform>();
        GridLayoutGroup grid = GetComponent<GridLayoutGroup>();

        if (rectTrans != null && grid != null)
        {
            // If there are no children yet, wait once until the end of the frame and check again;
            // if it is still empty there is nothing to size.
            if(transform.childCount == 0)
            {
                yield return new WaitForEndOfFrame();
            }

            if(transform.childCount == 0)
            {
                yield break;
            }
            RectTransform child = transform.GetChild(0).GetComponent<RectTransform>();

            switch (grid.startAxis)
            {
                case GridLayoutGroup.Axis.Vertical:
                    grid.cellSize = new Vector2(rectTrans.rect.width, child.rect.height);
                    // Example: 3 children 100 tall, spacing 10 and padding 5 top and bottom give
                    // 300 + 2 * 10 + 10 = 330.
                    float height = child.rect.height * transform.childCount;
                    height += (transform.childCount - 1) * grid.spacing.y + grid.padding.top + grid.padding.bottom;
                    rectTrans.sizeDelta = new Vector2(rectTrans.sizeDelta.x, height);
                    break;
                case GridLayoutGroup.Axis.Horizontal:
                    grid.cellSize = new Vector2(child.rect.width, rectTrans.rect.height);
                    float width = child.rect.width * transform.childCount;
                    width += (transform.childCount - 1) * grid.spacing.x + grid.padding.left + grid.padding.right;
                    rectTrans.sizeDelta = new Vector2(width, rectTrans.sizeDelta.y);
                    break;
                default:
                    break;
            }

            // A limit of zero or less means no limit on that axis. The clamp runs after the
            // container size was computed, so it does not shrink the container.
            if (maxCellSizeX > 0)
            {
                if (grid.cellSize.x > maxCellSizeX)
                {
                    grid.cellSize = new Vector2(maxCellSizeX, grid.cellSize.y);
                }
            }

            if (maxCellSizeY > 0)
            {
                if (grid.cellSize.y > maxCellSizeY)
                {
                    grid.cellSize = new Vector2(grid.cellSize.x, maxCellSizeY);
                }
            }

            grid.enabled = true;
        }
    }
}
