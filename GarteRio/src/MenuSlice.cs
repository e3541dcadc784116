/*
 * Menu items are laid out around a cone as consecutive arcs, and a rotation node is turned so the
 * selected item comes round. The node chain runs root, translate, a fixed initial rotation, then
 * the rotation node. Items, decorations and gaps each advance a running start angle by their arc
 * length, so their order of addition sets their place on the cone. Selection works through an
 * index into the menu item list only; decorations share the angle sequence but are never selected.
 * SelectMenuItem deselects all items, selects one, then either snaps the rotation or animates it
 * over 0.3 s with an eased slerp.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using ExEngine;
using ExEngine.Graphics;
using ExEngine.SceneGraph;

namespace GarteRio
{
    class MenuSlice
    {
        private ExNode parent;
        private ExNode root;
        private ExNode rotateRoot;
        private ExNode translateRoot;
        /// <summary>
        /// Holds a fixed -80 yaw between the translate and rotate nodes, so every item orientation
        /// is applied on top of it.
        /// </summary>
        private ExNode initRotateRoot;

        private float coneRadius;
        private float coneHeight;

        /// <summary>
        /// Running angle in degrees where the next item, decoration or gap begins.
        /// </summary>
        private float currentStartAngle;
        /// <summary>
        /// Index into menuItems only; decorations are not counted.
        /// </summary>
        private int currentMenuItem;

        /// <summary>
        /// Runs 0.3 s; its start and end are overwritten on each animated selection.
        /// </summary>
        private ExGenInterval<Quaternion> rotInterval;

        public ExNode Root
        {
            get
            {
                return root;
            }
        }

        public ExNode TranslateRoot
        {
            get
            {
                return translateRoot;
            }
        }

        internal ExNode RotateRoot
        {
            get
            {
                return rotateRoot;
            }
        }

        public float ConeRadius
        {
            get
            {
                return coneRadius;
            }
        }

        public float ConeHeight
        {
            get
            {
                return coneHeight;
            }
        }

        List<MenuItem> menuItems = new List<MenuItem>();
        List<MenuItem> decorations = new List<MenuItem>();

        public MenuSlice(ExNode parent, float coneRadius, float coneHeight)
        {
            this.parent = parent;

            root = new ExNode("MenuSliceRootNode");
            translateRoot = new ExNode("MenuSliceTranslateRoot");
            rotateRoot = new ExNode("MenuSliceRotateRoot");
            initRotateRoot = new ExNode("MenuSliceInitRotateRoot");

            root.AttachChild(translateRoot);
            translateRoot.AttachChild(initRotateRoot);
            initRotateRoot.AttachChild(rotateRoot);

            initRotateRoot.SetLocalRotate(new Vector3(0, -80, 0));

            this.coneRadius = coneRadius;
            this.coneHeight = coneHeight;

            LoadInterval();

            currentStartAngle = 0.0f;

            parent.AttachChild(root);

            // The slice starts hidden until Show is called.
            Hide();
        }

        void LoadInterval()
        {
            rotInterval = new ExGenInterval<Quaternion>(OnRotate, 0.3f, Quaternion.Identity, Quaternion.Identity);
        }

        void OnRotate(Quaternion start, Quaternion end, float time)
        {
            // SmoothStep eases the blend: at time 0.25 the slerp weight is 0.15625, at 0.5 it is
            // 0.5.
            rotateRoot.SetLocalRotate(Quaternion.Slerp(start, end, MathHelper.SmoothStep(0.0f, 1.0f, time)));
        }

        public void Show()
        {
            root.Hide = false;
        }

        public void Hide()
        {
            root.Hide = true;
        }

        /// <summary>
        /// Returns the first item with a matching name, or -1; decorations are not searched.
        /// </summary>
        public int GetMenuItemIndex(string menuItemName)
        {
            for (int i = 0; i < menuItems.Count; ++i)
            {
                if (menuItems[i].Name == menuItemName)
                {
                    return i;
                }
            }

            return -1;
        }

        public MenuItem GetMenuItem(string menuItemName)
        {
            int index = GetMenuItemIndex(menuItemName);

            if (index < 0)
            {
                return null;
            }

            return menuItems[index];
        }

        public MenuItem AddMenuItem(string menuItemName, Texture2D texture, 
                                    float width, float height)
        {
            return AddMenuItem(menuItemName, texture, Vector2.Zero, Vector2.One, width, height);
        }

        public MenuItem AddMenuItem(string menuItemName, Texture2D texture, 
                                    Vector2 minUV, Vector2 maxUV,
                                    float width, float height)
        {
            float startAngle = currentStartAngle;
            // Arc width becomes an angle as width / coneRadius radians: width 2 on radius 4 gives
            // 0.5 rad, about 28.65 degrees, so this item spans 0 to 28.65 and the next starts at
            // 28.65.
            float endAngle = currentStartAngle + MathHelper.ToDegrees(width / coneRadius);

            MenuItem item = new MenuItem(menuItemName, this, 
                                            texture, 
                                            minUV, maxUV,
                                            startAngle, endAngle, 
                                            height);

            menuItems.Add(item);

            // New items start deselected.
            item.Deselect();

            currentStartAngle = endAngle;

            return item;
        }

        public MenuItem AddDecorations(string menuItemName, Texture2D texture, 
                                    Vector2 minUV, Vector2 maxUV, float width, float height)
        {
            float startAngle = currentStartAngle;
            float endAngle = currentStartAngle + MathHelper.ToDegrees(width / coneRadius);

            MenuItem item = new MenuItem(menuItemName, this,
                                            texture,
                                            minUV, maxUV,
                                            startAngle, endAngle,
                                            height);

            // Decorations switch to the fog technique and go to their own list, so they are never
            // selected, deselected or found by name.
            item.Node.Effect.CurrentTechnique = item.Node.Effect.Techniques["RenderWithFog"];
            decorations.Add(item);

            currentStartAngle = endAngle;

            return item;
        }

        void DeselectAllItems()
        {
            for (int i = 0; i < menuItems.Count; ++i)
            {
                menuItems[i].Deselect();
            }
        }

        public void AddEmptySpace(float dist)
        {
            // Same conversion as for items, shifting every later item without adding one.
            currentStartAngle += MathHelper.ToDegrees(dist / coneRadius);
        }

        public string GetSelectedMenuItem()
        {
            return menuItems[currentMenuItem].Name;
        }

        public void SelectMenuItem(string itemName, bool animate)
        {
            int index = GetMenuItemIndex(itemName);

            SelectMenuItem(index, animate);
        }

        /// <summary>
        /// Orientation is in degrees: the animated branch converts it with ToRadians, while the
        /// Vector3 overload receives it directly.
        /// </summary>
        public void SelectMenuItem(int idx, bool animate)
        {
            currentMenuItem = idx;

            DeselectAllItems();

            MenuItem item = menuItems[idx];
            item.Select();

            if (animate)
            {
                // The animation starts from the node's current rotation, so a new selection during
                // an animation continues from wherever it is.
                rotInterval.Start = rotateRoot.GetLocalRotate();
                rotInterval.End = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(item.Orientation), 0.0f, 0.0f);
                rotInterval.Play();
            }
            else
            {
                rotateRoot.SetLocalRotate(new Vector3(0, item.Orientation, 0));
            }
        }

        /// <summary>
        /// Wraps around: from index 0 with three items it moves to 2; MoveRight from 2 returns to
        /// 0.
        /// </summary>
        public void MoveLeft(bool animate)
        {
            --currentMenuItem;
            if (currentMenuItem < 0)
            {
                currentMenuItem = menuItems.Count - 1;
            }

            SelectMenuItem(currentMenuItem, animate);
        }

        public void MoveRight(bool animate)
        {
            ++currentMenuItem;
            if (currentMenuItem >= menuItems.Count)
            {
                currentMenuItem = 0;
            }

            SelectMenuItem(currentMenuItem, animate);
        }
        
        public void RemoveMenuItem(string name)
        {
            for (int i = 0; i < menuItems.Count; i++)
            {
                if (menuItems[i].Name == name)
                {
                    // This local parent is the item node's scene parent, not the slice's parent
                    // field.
                    ExNode parent = menuItems[i].Node.Parent;
                    parent.DetachChild(menuItems[i].Node);
                    // currentMenuItem is shifted so it keeps pointing at the same item, or at the
                    // new last item when the selected last item is removed.
                    menuItems.RemoveAt(i);
                    // With A, B, C and C selected, removing C leaves two items and index 2, which
                    // drops to 1; removing A while B is selected moves the index from 1 to 0,
                    // still on B.
                    if (i < currentMenuItem || (currentMenuItem >= menuItems.Count && currentMenuItem > 0))
                    {
                        --currentMenuItem;
                    }
                    // Only the first item with the name is removed.
                    break;
                }
            }
        }
    }
}
