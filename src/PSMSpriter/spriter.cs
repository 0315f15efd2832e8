/*
 * Loads an XML animation file made of folders, entities and animations, and draws one moment of an
 * animation into a GameEngine2D Scene. PSMSpriterModel turns folder entries into textures and
 * entity nodes into animations, and each animation parses its mainline and timeline keys into
 * PSMSpriterKey objects. A key holds objects placed inline or references into timeline keys.
 * Drawing passes down from model to entity to animation to key: the animation picks the mainline
 * key for the time, and keys resolve references, tween objects toward the next timeline key and
 * add one SpriteUV per object to the scene. The model's folders list is handed down to every draw
 * and indexed by each object's folder and file.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.HighLevel.GameEngine2D;
using Sce.PlayStation.HighLevel.GameEngine2D.Base;
using Math = Sce.PlayStation.HighLevel.GameEngine2D.Base.Math;

namespace PSMSpriter{
	
	public class PSMSpriterFile
	{
		public TextureInfo texture; 
		public int folder;
		public int file;
		/// <summary>
		/// The TextureInfo is built with a 16 by 16 tile grid over the loaded texture.
		/// </summary>
		public PSMSpriterFile(string file, int folderID, int fileID)
		{
			this.folder = folderID;
			this.file = fileID;
			// Collapses doubled slashes in the joined path, e.g. "sprites//arm.png" becomes
			// "sprites/arm.png".
			file = file.Replace("//","/");
			this.texture = new TextureInfo(new Texture2D(file, false), new Vector2i(16,16));
		}
	}
	
	
	/// <summary>
	/// timeline and key are used as list positions in the animation's timelines and in that
	/// timeline's keys, not matched against ids.
	/// </summary>
	public class PSMSpriterObjectRef
	{
		public int id;
		public int timeline;
		public int key;
		public PSMSpriterObjectRef(int id, int timeline, int key)
		{
			this.id = id;
			this.timeline = timeline;
			this.key = key;
		}
	}
	
	
	
	public class PSMSpriterKey
	{
		public int key;
		public int time;
		public int spin;
		/// <summary>
		/// Holds both PSMSpriterObjectRef and PSMSpriterObject items; draw tells them apart by
		/// type.
		/// </summary>
		private List<object> objects = new List<object>();
		/// <summary>
		/// Used for mainline keys, leaving spin at 0; mainline keys are drawn with no tween target,
		/// so spin is not read for them.
		/// </summary>
		public PSMSpriterKey(int key, int time)
		{
			this.key = key;
			this.time = time;
		}
		public PSMSpriterKey(int key, int time,int spin)
		{
			this.key = key;
			this.time = time;
			this.spin = spin;
		}
		public void addObject(PSMSpriterObjectRef obj)
		{
			this.objects.Add(obj);
		}
		
		public void addObject(PSMSpriterObject obj)
		{
			this.objects.Add(obj);
		}
		
		/// <summary>
		/// Draws every object of this key at offset (x,y) times scale. time_ms is the time within
		/// the animation and length its length; together with this key's time and tweenTo's time
		/// they give the tween progress. References recurse into their timeline key with the
		/// following key of that timeline as its target.
		/// </summary>
		public void draw(float x, float y, float scale, bool flip_h, Vector4 col, int time_ms, int length, PSMSpriterKey tweenTo, Scene scene, List<List<PSMSpriterFile>> folders, List<PSMSpriterTimeline> timelines){
			TextureInfo memteo = null;
			foreach(object current_object in objects){
				if(current_object is PSMSpriterObjectRef){
					PSMSpriterObjectRef o = (PSMSpriterObjectRef)current_object;
					// The next key wraps to the first, e.g. a reference to key 2 of a three-key
					// timeline tweens toward key 0.
					PSMSpriterKey tweenRef = timelines[o.timeline].keys[(o.key+1)%(timelines[o.timeline].keys.Count)];
					// A timeline with a single key has nothing to tween to, so that key is drawn
					// static.
					if(timelines[o.timeline].keys.Count==1)
						tweenRef=null;
					timelines[o.timeline].keys[o.key].draw(x,y,scale,flip_h,col,time_ms,length,tweenRef,scene,folders,timelines);
				} else if(current_object is PSMSpriterObject){
					PSMSpriterObject obj = (PSMSpriterObject)current_object;
					float oangle = 0;
					float ox,oy,oscale_x,oscale_y,orotx,oroty;
					if(tweenTo!=null && tweenTo.objects.Count>0){
						// Only the first object of the target key is tweened against; a target
						// key left with no objects draws this one static.
						PSMSpriterObject tt = (PSMSpriterObject)tweenTo.objects[0];
						// Fraction of the way from this key's time to the target's. When the
						// target's time is earlier (the wrap to key 0), length stands in as the
						// end, e.g. time 800, target time 0, length 1000, time_ms 900 gives
						// 100/200 = 0.5.
						float progress = ((float)time_ms-time)/(((tweenTo.time<time)?length:tweenTo.time)-time);
						ox = Math.Lerp(obj.x,tt.x,progress);
						oy = Math.Lerp(obj.y,tt.y,progress);
						oscale_x = Math.Lerp(obj.scale_x,tt.scale_x,progress);
						oscale_y = Math.Lerp(obj.scale_y,tt.scale_y,progress);
						orotx = Math.Lerp(obj.pivot_x,tt.pivot_x,progress);
						oroty = Math.Lerp(obj.pivot_y,tt.pivot_y,progress);
						
						bool spin_fix_1 = false;
						bool spin_fix_2 = false;
						
						// spin 1 turns with increasing angle: a smaller target gets 360 added, so
						// 350 to 10 lerps over 350 to 370.
						if(tt.angle-obj.angle<0 && spin==1){
							spin_fix_1 = true;
						}
						// spin -1 is the mirror: a larger target gets 360 taken off, so 10 to 350
						// lerps over 10 to -10.
						if(tt.angle-obj.angle>0 && spin==-1){
							spin_fix_2 = true;
						}
						oangle = Math.Lerp(obj.angle,tt.angle+(spin_fix_1?360:0)-(spin_fix_2?360:0),progress);
					} else {
						ox = obj.x;
						oy = obj.y;
						oscale_x = obj.scale_x;
						oscale_y = obj.scale_y;
						oangle = obj.angle;
						orotx = obj.pivot_x;
						oroty = obj.pivot_y;
					}
					
					// Mirrors around x: x is negated, the angle becomes 360 minus angle and pivot
					// x becomes 1 minus pivot x, e.g. 30 becomes 330 and pivot 0.2 becomes 0.8.
					if(flip_h){
						ox = ox*-1;
						oangle -= 360;
						oangle *= -1;
						orotx -=1;
						orotx*=-1;
					}
					memteo = folders[obj.folder][obj.file].texture;
					// A new SpriteUV is added to the scene for each object on every draw, sized to
					// the texture's pixel width and height.
					SpriteUV sprite = new SpriteUV(memteo);
					sprite.Quad.S = new Vector2(memteo.Texture.Width,memteo.Texture.Height);
					sprite.Position = new Vector2((ox*scale)+x,(oy*scale)+y);
					// The normalized pivot is used both to place the quad and as the rotation
					// point, so the object turns about it.
					sprite.CenterSprite (new Vector2(orotx,oroty));
					sprite.Pivot = new Vector2(orotx,oroty);
					sprite.Rotate(Math.Deg2Rad(oangle));
					sprite.Scale = new Vector2(oscale_x*scale,oscale_y*scale);
					sprite.FlipU = flip_h;
					sprite.Color = col;
					scene.AddChild(sprite);
				}
			}
			// Once objects have been drawn, one more sprite using the last texture is added with a
			// zero-sized quad.
			if(memteo!=null){
				SpriteUV sprite = new SpriteUV(memteo);
				sprite.Quad.S = new Vector2(0,0);
				scene.AddChild(sprite);
			}
		}
	}
	
	/// <summary>
	/// One image placement; folder and file index the model's folders list, and the pivot is in
	/// normalized image units.
	/// </summary>
	public class PSMSpriterObject
	{
		public int folder;
		public int file;
		public float x;
		public float y;
		public float angle;
		public float scale_x;
		public float scale_y;
		public float pivot_x;
		public float pivot_y;
		public PSMSpriterObject(int folder, int file, float x, float y, float angle, float scale_x, float scale_y, float pivot_x, float pivot_y)
		{
			this.folder = folder;
			this.file = file;
			this.x = x;
			this.y = y;
			this.angle = angle;
			this.scale_x = scale_x;
			this.scale_y = scale_y;
			this.pivot_x = pivot_x;
			this.pivot_y = pivot_y;
		}
	}
	
	
	public class PSMSpriterAnimation{
		private string name;
		private int id;
		private int length;
		private List<PSMSpriterKey> mainline = new List<PSMSpriterKey>();
		private List<PSMSpriterTimeline> timelines = new List<PSMSpriterTimeline>();
		public PSMSpriterAnimation(string name, int id, int length, XmlNode animation){
			this.name = name;
			this.id = id;
			this.length = length;
			
			// Children named mainline fill the mainline list; each timeline child is appended to
			// timelines in document order, and that order is what object references index.
			foreach(XmlNode info in animation){
				if(info.Name.Equals("mainline")){
					PSMSpriterModel.debug(">found mainline");
					foreach(XmlNode key in info.ChildNodes){
						if(key.Name.Equals("key")){
							int key_id = int.Parse(key.Attributes["id"].Value);
							// A key with no time attribute is at time 0.
							int time = (key.Attributes["time"]==null)?0:int.Parse(key.Attributes["time"].Value);
							PSMSpriterModel.debug(">    found key "+key_id+"/"+time);
							PSMSpriterKey k = new PSMSpriterKey(key_id,time);
							mainline.Add(k);
							
							foreach(XmlNode tag in key.ChildNodes){
								if(tag.Name.Equals("object_ref")){
									int ref_id = int.Parse(tag.Attributes["id"].Value);
									int timeline = int.Parse(tag.Attributes["timeline"].Value);
									int key_ref = int.Parse(tag.Attributes["key"].Value);
									PSMSpriterModel.debug(">    adding obj_ref "+ref_id);
									k.addObject(new PSMSpriterObjectRef(ref_id,timeline,key_ref));
								}
								if(tag.Name.Equals("object")){
									int folder = int.Parse(tag.Attributes["folder"].Value);
									int file = int.Parse(tag.Attributes["file"].Value);
									float x = (tag.Attributes["x"]==null) ? 0 : float.Parse(tag.Attributes["x"].Value);
									float y = (tag.Attributes["y"]==null) ? 0 : float.Parse(tag.Attributes["y"].Value);
									float scale_x = (tag.Attributes["scale_x"]==null) ? 1 : float.Parse(tag.Attributes["scale_x"].Value);
									float scale_y = (tag.Attributes["scale_y"]==null) ? 1 : float.Parse(tag.Attributes["scale_y"].Value);
									float angle = (tag.Attributes["angle"]==null) ? 0 : float.Parse(tag.Attributes["angle"].Value);
									// Missing attributes default to 0 for x, y, angle and pivot_x,
									// and to 1 for both scales and pivot_y.
									float pivot_x = (tag.Attributes["pivot_x"]==null) ? 0 : float.Parse(tag.Attributes["pivot_x"].Value);
									float pivot_y = (tag.Attributes["pivot_y"]==null) ? 1 : float.Parse(tag.Attributes["pivot_y"].Value);
									PSMSpriterModel.debug(">    adding obj");
									k.addObject(new PSMSpriterObject(folder,file,x,y,angle,scale_x,scale_y,pivot_x,pivot_y));
								}
							}
						}
					}
				} else if(info.Name.Equals("timeline")){
					int timeline_id = Int32.Parse(info.Attributes["id"].Value);
					string name_tl = (info.Attributes["name"]==null)?"":info.Attributes["name"].Value;
					PSMSpriterModel.debug("*found timeline "+name_tl);
					PSMSpriterTimeline tl = new PSMSpriterTimeline(timeline_id,name_tl);
					timelines.Add(tl);
					foreach(XmlNode key in info.ChildNodes){
						if(key.Name.Equals("key")){
							int key_id = int.Parse(key.Attributes["id"].Value);
							int time = (key.Attributes["time"]==null)?0:int.Parse(key.Attributes["time"].Value);
							// spin defaults to 1, turning toward increasing angles.
							int spin = (key.Attributes["spin"]==null)?1:int.Parse(key.Attributes["spin"].Value);
							PSMSpriterModel.debug("*    found key "+key_id+"/"+time);
							PSMSpriterKey k = new PSMSpriterKey(key_id,time,spin);
							tl.addKey(k);
							foreach(XmlNode tag in key.ChildNodes){
								if(tag.Name.Equals("object")){
									// Objects without a file are skipped, so that key may hold no
									// objects; a tween toward it is then not made and the earlier
									// key draws static.
									if(tag.Attributes["file"]==null){
										PSMSpriterModel.debug("EMPTY");
									} else {
										int file = int.Parse(tag.Attributes["file"].Value);
										int folder = int.Parse(tag.Attributes["folder"].Value);
										float x = (tag.Attributes["x"]==null) ? 0 : float.Parse(tag.Attributes["x"].Value);
										float y = (tag.Attributes["y"]==null) ? 0 : float.Parse(tag.Attributes["y"].Value);
										float scale_x = (tag.Attributes["scale_x"]==null) ? 1 : float.Parse(tag.Attributes["scale_x"].Value);
										float scale_y = (tag.Attributes["scale_y"]==null) ? 1 : float.Parse(tag.Attributes["scale_y"].Value);
										float angle = (tag.Attributes["angle"]==null) ? 0 : float.Parse(tag.Attributes["angle"].Value);
										float pivot_x = (tag.Attributes["pivot_x"]==null) ? 0 : float.Parse(tag.Attributes["pivot_x"].Value);
										float pivot_y = (tag.Attributes["pivot_y"]==null) ? 1 : float.Parse(tag.Attributes["pivot_y"].Value);
										PSMSpriterModel.debug("*    adding obj");
										k.addObject(new PSMSpriterObject(folder,file,x,y,angle,scale_x,scale_y,pivot_x,pivot_y));
									}
								}
							}
						}
					}
				}
			}
		}
		
		// work out keys we will be using.
		private void getAnimationKeys(int time_ms, out PSMSpriterKey first, out PSMSpriterKey second){
			first = null;
			second = null;
			for(int i=0;i<mainline.Count;i++){
				if(mainline[i].time<=time_ms){
					first = mainline[i];
					second = mainline[(i+1)%mainline.Count];
				}
			}
		}
		
		public void draw(float x, float y, float scale, bool flip_h, Vector4 col, int time_ms, Scene scene, List<List<PSMSpriterFile>> folders){
			PSMSpriterKey first,second;
			// Time wraps by length so animations loop, e.g. 2300 with length 1000 becomes 300; the
			// mainline key is drawn with no tween target.
			getAnimationKeys(time_ms % length,out first,out second);
			first.draw(x,y,scale,flip_h,col,time_ms%length,length,null,scene,folders,timelines);
		}
		
	}
	
	public class PSMSpriterEntity{
		private int id;
		private string name;
		private List<PSMSpriterAnimation> animations = new List<PSMSpriterAnimation>();
		public PSMSpriterEntity(int id, string name){
			this.id = id;
			this.name = name;
		}
		public void addAnimation(XmlNode animation){
			int id = Int32.Parse(animation.Attributes["id"].Value);
			string name = animation.Attributes["name"].Value;
			int length = int.Parse(animation.Attributes["length"].Value);
			PSMSpriterModel.debug("found animation: "+name+" "+id+"/"+length);
			
			PSMSpriterAnimation anim = new PSMSpriterAnimation(name,id,length,animation);
			animations.Add(anim);
		}
		public void draw(float x, float y, float scale, bool flip_h, int animation, Vector4 col, int time_ms, Scene scene, List<List<PSMSpriterFile>> folders){
			// animation is a position in the order animations were added, not their id attribute.
			PSMSpriterAnimation a = animations[animation];
			a.draw(x,y,scale,flip_h,col,time_ms,scene,folders);
		}
	}
	
	public class PSMSpriterModel
	{
		/// <summary>
		/// Has an empty body, so every debug call in this file does nothing.
		/// </summary>
		public static void debug(string debug_message){
		}
		private List<List<PSMSpriterFile>> folders = new List<List<PSMSpriterFile>>();
		private List<PSMSpriterEntity> entities = new List<PSMSpriterEntity>();
		/// <summary>
		/// The folder string is joined directly with file names, so it needs its trailing
		/// separator.
		/// </summary>
		public PSMSpriterModel(string folder, string file){
			loadFile(folder,file);
		}
		
		
		/// <summary>
		/// Disposes the TextureInfo of every loaded file; draw uses these textures, so the model
		/// should not be drawn afterwards.
		/// </summary>
		public void destroy(){
			foreach (List<PSMSpriterFile> folder in folders) {
				foreach(PSMSpriterFile file in folder){
					file.texture.Dispose();
				}
			}
		}
		
		
		
		public void draw(int entity, float x, float y, float scale, bool flip_h, int animation, Vector4 col, int time_ms, Scene scene){
			PSMSpriterEntity e = entities[entity];
			e.draw(x,y,scale,flip_h,animation,col,time_ms, scene, folders);
		}
		
		
		private void loadFile(string foldername, string filename){
			
			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources referenced by the XML are not fetched.
			doc.XmlResolver = null;
			doc.Load(foldername + filename);
			PSMSpriterModel.debug("Attempting to load spriter file " + foldername + filename);
			
			/*
		 * Load up the file and folders
		 * 
		 */
			debug("Loading files and folders ...");
			
			// Selects folder elements at any depth in the document.
			XmlNodeList folderNodes = doc.SelectNodes("//folder");
			
			foreach(XmlNode folder in folderNodes){
				int folder_id = int.Parse(folder.Attributes["id"].Value);
				// A list is appended only when folder_id is past the end, so ids are expected to
				// run 0, 1, 2 in document order for folder_id to index the right list.
				if(folders.Count<folder_id+1){
					folders.Add(new List<PSMSpriterFile>());
				}
				if(folder.HasChildNodes){
					foreach(XmlNode node in folder.ChildNodes){
						// Files are appended in child order, so an object's file index matches
						// only when file ids also run 0, 1, 2 in order.
						int file_id = int.Parse(node.Attributes["id"].Value);
						string file = foldername + node.Attributes["name"].InnerText;
						folders[folder_id].Add(new PSMSpriterFile(file,folder_id,file_id));
						debug(file+" "+folder_id+"/"+file_id);
					}
				}
			}
			debug("done.\n");
			
			/*
		 * Load up all the Animations
		 */
			debug("Attempting to load entity");
			
			XmlNodeList entityNodes = doc.SelectNodes("//entity");
			foreach(XmlNode entityNode in entityNodes){
				// Entities are stored in document order, and that order, not entity_id, is what
				// draw indexes.
				int entity_id = int.Parse(entityNode.Attributes["id"].InnerText);
				string entity_name = entityNode.Attributes["name"].InnerText;
				PSMSpriterEntity e = new PSMSpriterEntity(entity_id,entity_name);
				debug("loaded entity named "+entity_name);
				if(entityNode.HasChildNodes){
					foreach(XmlNode node in entityNode.ChildNodes){
						if(node.Name.Equals("animation")){
							e.addAnimation(node);
						}
					}
				}
				entities.Add(e);
			}
			debug("done.\n");
		}
		
		
	}
	
	
}
