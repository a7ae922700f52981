/*
 * Checks three rules on objects built directly while the shared game fixture is up. A list finds
 * an item by tag even when an earlier item's tag is null. A window ends a child's mouse capture
 * when that child is removed, so the root can then capture the mouse and be dragged. Going back
 * right after a second scene is pushed leaves the first scene undisposed.
 */
using Microsoft.Xna.Framework;
using TelnoVel.Lotus.Gui;
using TelnoVel.Lotus.Scenes;
using Xunit;

namespace TelnoVel.Lotus.Tests
{
    /// <summary>
    /// The rules of the menus' building blocks (lists, windows, the scene stack) that every screen
    /// rests on, driven directly on the fixture's running game.
    /// </summary>
    [Collection("game")]
    public class MenuRuleTests
    {
        /// <summary>
        /// The fixture is not kept; each test acts only on the objects it builds itself.
        /// </summary>
        public MenuRuleTests(GameFixture game)
        {
        }

        [Fact]
        public void ListSelectsByTagPastAnItemWithoutOne()
        {
            GuiList list = new GuiList();
            // The first item's tag is null, so the tag search has to step past it to find 2, which
            // is the item at index 1.
            list.AddListItem("none", null);
            list.AddListItem("two", 2);
            list.UpdateListItems();
            list.SetSelectedByTag(2);
            Assert.Equal(1, list.Selected);
        }

        [Fact]
        public void MouseCaptureEndsWithTheChildRemovedAndTheRootCanDragItself()
        {
            GuiWindow root = new GuiWindow(), child = new GuiWindow();
            root.SetSize(400, 400);
            child.SetSize(100, 100);
            root.AddChild(child);
            bool handled = false;
            // The press at (10,10) falls on the child, as the assert after it shows, and the child
            // takes the mouse capture.
            root.ProcessMouseDown(MouseButton.Left, new Point { X = 10, Y = 10 }, ref handled);
            Assert.True(child.HasMouseCapture);
            root.RemoveChild(child);
            // the press now reaches the root, which captures the mouse itself and is dragged
            handled = false;
            root.ProcessMouseDown(MouseButton.Left, new Point { X = 200, Y = 200 }, ref handled);
            handled = false;
            // A 20-pixel move to the right while the root holds the capture drags the root, so its
            // X is expected to be 20.
            root.ProcessMouseMove(new Point { X = 220, Y = 200 }, 20, 0, ref handled);
            Assert.Equal(20, root.Rect.X);
        }

        /// <summary>
        /// Records that Dispose ran and still calls the base Dispose, so the scene is torn down as
        /// usual.
        /// </summary>
        sealed class ProbeScene : Scene
        {
            public bool Disposed;

            public override void Dispose()
            {
                Disposed = true;
                base.Dispose();
            }
        }

        [Fact]
        public void GoingBackDuringAForwardSlideKeepsTheSceneUnderneath()
        {
            SceneManager scenes = new SceneManager();
            ProbeScene menu = new ProbeScene();
            scenes.NavigateForward(menu);
            scenes.NavigateForward(new ProbeScene());
            // Back comes straight after the second push, while its forward slide may still be
            // running, and the first scene must not be disposed by it.
            scenes.NavigateBack();
            Assert.False(menu.Disposed);
        }
    }
}
