/*
 * Full-screen map overlay that draws through the world's plates and closes itself on Cross or
 * Circle.
 */
using EntityEngine;
using static Sce.PlayStation.HighLevel.GameEngine2D.Base.Input2;

using ConsoleEngine;

namespace UIEngine
{
	public class UIMap : UIComponent{

		public override void draw (World wo)
		{
			wo.plates.rawdraw(0,0,22,wo.console,0,0,40,40);
		}
		
		public override bool update (World w)
		{
			if(GamePad0.Cross.Press||GamePad0.Circle.Press){
				UIContainer.getContainer().pop(this);
			}
			// Returning true means layers beneath never see input while it is open.
			return true;
		}
	}
}
