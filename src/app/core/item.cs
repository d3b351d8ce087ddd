/*
 * Holds the state of one game object in a wrapping 2D field and moves, steers, collides and draws
 * it. Items share one array in which type none marks a free slot, and the collision and placement
 * methods skip none and demoShip entries. processItem advances heading and position. findCollision
 * picks the deepest overlap in the shared array; reflectCollision bounces a pair apart, and
 * removeOverlap pushes overlapping items clear. renderItem draws the item at its location wrapped
 * against the camera. notifyNewSpinDuration has to run after spinDurationX or spinDurationY
 * change, because renderItem reads the derived spin360 values rather than the durations.
 */
using System;

using OpenTK;

namespace app.core {
    class item {
        /// <summary>
        /// Only ufo and demoShip get the random velocity tracking in processItem, and only ship
        /// steers its heading from targetX/targetY; other types face along their velocity when
        /// auto-rotated.
        /// </summary>
        public enum itemType : int {
            none=0
            ,demoShip
            ,ship
            ,asteroid
            ,ufo
            ,powerUp
        }
        public enum itemSubType : int {
            none=0
            ,shockwave
            ,shield
            ,health
            ,rapidFire
            ,repulse
            ,fireball
        }
        /// <summary>
        /// trackingFire stops processItem from decaying a ship's targetX/targetY, so the ship keeps
        /// aiming at the last target while it fires.
        /// </summary>
        public enum itemStatus : int {
            none=0
            ,trackingMove
            ,trackingFire
        }
        /// <summary>
        /// auto follows the heading logic in processItem, spinning turns at the rate set by
        /// notifyNewSpinDuration, and none draws the model unrotated.
        /// </summary>
        public enum rotationType : int {
            none=0
            ,auto
            ,spinning
        }
        
        /// <summary>
        /// Equals 180/π, so one radian converts to about 57.3 degrees.
        /// </summary>
        private const double mathRadianToDegrees=360.0/(Math.PI*2.0);
        
        public itemType type;
        public itemSubType subType;
        public itemStatus status;
        public rendering.model.mdlModel model;
        /// <summary>
        /// invulnerableTime is counted down by one per processItem call, not by elapsed time.
        /// </summary>
        public int invulnerableTime,effectID;
        public float modelRadius,collisionRadius;
        public float curLocX,curLocY,velocityX,velocityY;
        /// <summary>
        /// For ufo and demoShip, targetX/targetY are a velocity the item eases toward; for a ship
        /// they give the facing direction. targetTime is the time left before a new random target
        /// is drawn.
        /// </summary>
        public float targetX,targetY,targetTime;
        public rotationType rotation;
        /// <summary>
        /// Angles are in degrees. angleZ is the heading, kept in -180..180, and angleX/angleY are
        /// tilts that grow with the size of the remaining turn.
        /// </summary>
        public double angleX,angleY,angleZ;
        public double spin360X,spin360Y;
        public float spinDurationX,spinDurationY;
        public float twoD_X,twoD_Y,twoD_Z,twoD_Radius;
        public bool twoD_Visible;
        public float chainDuration,chainFactor;
        /// <summary>
        /// The default scale of 1 makes renderItem skip the extra vertex transform.
        /// </summary>
        private float vertextOriginX,vertextScaleX;
        
        public item() {
            reset();
        }
        
        /// <summary>
        /// Returns the direction of the vector in degrees, in -180..180; Atan2 takes y first, so
        /// (0,1) gives 90.
        /// </summary>
        static private double mathGetAngle(double deltaX,double deltaY) {
            return(Math.Atan2(deltaY,deltaX)*mathRadianToDegrees);
        }
        
        /// <summary>
        /// Returns the slot to an empty none item; vertextScaleX goes back to 1 rather than 0 so
        /// that rendering a reused slot is not flattened.
        /// </summary>
        public void reset() {
            type=itemType.none;
            subType=itemSubType.none;
            status=itemStatus.none;
            model=null;
            invulnerableTime=0;
            effectID=0;
            modelRadius=0.0f;
            collisionRadius=0.0f;
            curLocX=0.0f;
            curLocY=0.0f;
            velocityX=0.0f;
            velocityY=0.0f;
            targetX=0.0f;
            targetY=0.0f;
            targetTime=0.0f;
            rotation=rotationType.none;
            angleX=0.0;
            angleY=0.0;
            angleZ=0.0;
            spinDurationX=0.0f;
            spinDurationY=0.0f;
            spin360X=spin360Y=0.0;
            twoD_X=0.0f;
            twoD_Y=0.0f;
            twoD_Z=0.0f;
            twoD_Radius=0.0f;
            twoD_Visible=false;
            chainDuration=0.0f;
            chainFactor=0.0f;
            
            vertextOriginX=0.0f;
            vertextScaleX=1.0f;
        }
        
        /// <summary>
        /// Converts each spin period into degrees per unit of time, with a zero period meaning no
        /// spin: spinDurationX=4 gives 90.
        /// </summary>
        public void notifyNewSpinDuration() {
            spin360X=(spinDurationX==0.0f)?0.0:(360.0/(double)spinDurationX);
            spin360Y=(spinDurationY==0.0f)?0.0:(360.0/(double)spinDurationY);
        }
        
        /// <summary>
        /// Pushes this item away from a repulse point if it lies strictly inside repulseRadius,
        /// working in the repulser's moving frame by taking its velocity out first and adding it
        /// back at the end.
        /// </summary>
        public void repulseItem(float maxPush,float repulseRadius,float repulseLocX,float repulseLocY,float repulseVelocityX,float repulseVelocityY,bool exponential) {
            float deltaX,deltaY,distance;
            double pushAngle,difference;
            
            // The cheap per-axis checks reject distant items before the square root.
            deltaX=specs.wrapLocation(curLocX-repulseLocX);
            if ((deltaX>=repulseRadius) || (deltaX<=-repulseRadius)) return;
            deltaY=specs.wrapLocation(curLocY-repulseLocY);
            if ((deltaY>=repulseRadius) || (deltaY<=-repulseRadius)) return;
            distance=(float)Math.Sqrt((double)((deltaX*deltaX)+(deltaY*deltaY)));
            if (distance>=repulseRadius) return;
            
            velocityX-=repulseVelocityX;
            velocityY-=repulseVelocityY;
            pushAngle=Math.Atan2((double)deltaY,(double)deltaX);
            // difference is the angle between the outward push direction and the relative
            // velocity, wrapped into -π..π before its absolute value is taken.
            difference=pushAngle-(Math.Atan2((double)velocityY,(double)velocityX));
            if (difference>Math.PI) {
                difference-=Math.PI*2.0;
            }
            else {
                if (difference<-Math.PI) difference+=Math.PI*2.0;
            }
            if (difference<0.0) difference=-difference;
            difference=difference/Math.PI;  // range 0 to 1, between coming in straight on to tangent to circle
            // Scaled by depth: an item 5 inside a radius of 10 that is heading straight at the
            // point gets 1×0.5, so the push is half of maxPush.
            difference=difference*((repulseRadius-distance)/repulseRadius);
            if (exponential) {
                // Squaring twice raises the factor to the fourth power, so 0.5 becomes 0.0625 and
                // the push fades much faster toward the edge.
                difference*=difference;
                difference*=difference;
            }
            difference*=(double)maxPush;
                
            velocityX+=(float)(Math.Cos(pushAngle)*difference);
            velocityY+=(float)(Math.Sin(pushAngle)*difference);
            velocityX+=repulseVelocityX;
            velocityY+=repulseVelocityY;
        }
        
        /// <summary>
        /// Advances one step of elapsedTime. Slots of type none are untouched.
        /// </summary>
        public void processItem(float elapsedTime) {
            double ang,diff;
            float deltaTime;
            
            if (type==itemType.none) return;
            
            if (invulnerableTime>0) invulnerableTime--;
                
            if ((type==itemType.ufo) || (type==itemType.demoShip)) {
                // A negative elapsedTime adds to targetTime and makes the current velocity the
                // target, so no new random target is drawn during that step.
                if (elapsedTime<0.0f) {
                    targetTime-=elapsedTime;
                    targetX=velocityX;
                    targetY=velocityY;
                }
                else {
                    if ((targetTime-=elapsedTime)<=0.0f) {
                        // Adding rather than assigning keeps any overshoot, so the interval stays
                        // steady across uneven frames.
                        targetTime+=4.16667f;
                        if (type==itemType.demoShip) {
                            targetX=(rendering.core.renderer.randomFloat()*2.0f-1.0f)*specs.speedDemoMax;
                            targetY=(rendering.core.renderer.randomFloat()*2.0f-1.0f)*specs.speedDemoMax;
                        }
                        else {
                            targetX=(rendering.core.renderer.randomFloat()*2.0f-1.0f)*specs.speedUfoMax;
                            targetY=(rendering.core.renderer.randomFloat()*2.0f-1.0f)*specs.speedUfoMax;
                        }
                    }

                    // A power of elapsedTime makes the decay independent of frame size: two steps
                    // of 0.5 shrink the gap to the target by the same factor as one step of 1.
                    deltaTime=(float)Math.Pow(0.16080667078495026,elapsedTime);
                    velocityX=(((velocityX-targetX)*deltaTime)+targetX);
                    velocityY=(((velocityY-targetY)*deltaTime)+targetY);
                }
            }
                
            // Items that are not auto-rotated only move; the heading logic below is skipped.
            if (rotation!=rotationType.auto) {            
                curLocX=specs.wrapLocation(curLocX+(velocityX*elapsedTime));
                curLocY=specs.wrapLocation(curLocY+(velocityY*elapsedTime));
                return;
            }
                        
                // normal tracking rotation
                
            if ((type==itemType.ship) && (status!=itemStatus.trackingFire)) {
                // The same frame-independent decay lets an idle ship's aim fade toward zero.
                deltaTime=(float)Math.Pow(0.046069798986952,elapsedTime);
                targetX*=deltaTime;
                targetY*=deltaTime;
            }
            
            if (type==itemType.ship) {
                // With a near-zero aim vector there is no direction, so the ship keeps its current
                // heading.
                if ((targetX<0.00000001f) && (targetX>-0.00000001f) && (targetY<0.00000001f) && (targetY>-0.00000001f)) {
                    ang=angleZ;
                }
                else {
                    ang=mathGetAngle((double)targetX,(double)targetY);
                }
            }
            else {
                ang=mathGetAngle((double)velocityX,(double)velocityY);
            }
            
            // diff is wrapped to the shorter turn, so going from 170 to -170 is a turn of +20
            // rather than -340.
            diff=ang-angleZ;
            if (diff>180.0) {
                diff-=360.0;
            }
            else {
                if (diff<-180.0) diff+=360.0;
            }
            
            // Example: with diff 90 the tilts are -45 and -11.25, and the heading moves 162
            // degrees per unit of time, so it slows as it nears the target.
            angleX=(diff*-0.5);
            angleY=(diff*-0.125);
            angleZ+=((diff*1.8)*(double)elapsedTime);
            if (angleZ>180.0) {
                angleZ-=360.0;
            }
            else {
                if (angleZ<-180.0) angleZ+=360.0;
            }
            
                // add velocity
                
            curLocX=specs.wrapLocation(curLocX+(velocityX*elapsedTime));
            curLocY=specs.wrapLocation(curLocY+(velocityY*elapsedTime));
        }
        
        /// <summary>
        /// Draws the item with accessory taking the place of model when one is given; scaleFactor
        /// scales only the drawn size, not the visibility test.
        /// </summary>
        public void renderItem(rendering.core.renderer renderEngine,rendering.model.mdlModel accessory,float scaleFactor,bool fetch2DSpecs) {
                // skip empty items and demo ships
                
            if ((type==itemType.none) || (type==itemType.demoShip)) return;
            
            float radius,x,y;
            rendering.core.camera camera;
            
            radius=modelRadius*scaleFactor;
            
                // get global translation values
                
            x=specs.wrapLocation(curLocX,renderEngine.cameraLocX);
            y=specs.wrapLocation(curLocY,renderEngine.cameraLocY);
                
                // get camera
                
            camera=renderEngine.activeCamera;
            
                // see if it's visible
            
            bool visible=camera.boundsAreVisible(x,y,0.0f,modelRadius,modelRadius*2.5f);
            
                // if debug 2D info is wanted, fetch it

            if (fetch2DSpecs) {
                // These copies are made before the visibility return, so they are refreshed even
                // for items that are not drawn.
                twoD_Visible=visible;
                twoD_X=camera.twoD_X;
                twoD_Y=camera.twoD_Y;
                twoD_Z=camera.twoD_Z;
                twoD_Radius=camera.twoD_Radius;
            }
            
            if (!visible) return;
            
                // draw item
                
            camera.push();
            camera.setLoc(x,y,0.0f);
            camera.setScale(radius,radius,radius);
            
            if (rotation==rotationType.spinning) {
                // Each axis uses its own period and its per-unit rate from notifyNewSpinDuration.
                camera.setAngle(renderEngine.timingAngle((double)spinDurationX,spin360X),1.0,0.0,0.0);
                camera.setAngle(renderEngine.timingAngle((double)spinDurationY,spin360Y),0.0,1.0,0.0);
            }
            else {
                if (rotation==rotationType.auto) {
                    // The heading is applied first and the tilts after it.
                    camera.setAngle(angleZ,0.0,0.0,1.0);
                    camera.setAngle(angleX,1.0,0.0,0.0);
                    camera.setAngle(angleY,0.0,1.0,0.0);
                }
            }
            
            if (vertextScaleX!=1.0f) {
                // Moving to vertextOriginX, scaling and moving back stretches the model along x
                // about that origin rather than about its centre.
                camera.setLoc(vertextOriginX,0.0f,0.0f);
                camera.setScale(vertextScaleX,1.0f,1.0f);
                camera.setLoc(-vertextOriginX,0.0f,0.0f);
            }
            
            renderEngine.activeLights.setLightsForLocation(camera,specs.maxLights);
            
            (accessory!=null?accessory:model).render(renderEngine);
            
            camera.pop();
        }
        
        /// <summary>
        /// A scaleX of 1 turns the stretch off; any other value makes renderItem apply it.
        /// </summary>
        public void setVertexScale(float originX,float scaleX) {
            vertextOriginX=originX;
            vertextScaleX=scaleX;
        }
        
        /// <summary>
        /// Picks random spots, up to 2000 of them, until one is far enough from the camera, not in
        /// front of behindItem, and clear of every live item. If all 2000 fail, the last spot tried
        /// is kept.
        /// </summary>
        public void setRandomLocation(rendering.core.renderer renderEngine,item[] itemList,int numItems,float minDistanceFromCamera,item behindItem) {
            int remains;
            bool spotFound;
            float deltaX,deltaY,dist;
            double ang;
            
            remains=2000;
            
            while (remains>0) {
                // The x and y spans are set by specs.fieldDiameter and offset by
                // specs.fieldRadius.
                curLocX=(rendering.core.renderer.randomFloat()*specs.fieldDiameter)-specs.fieldRadius;
                curLocY=(rendering.core.renderer.randomFloat()*specs.fieldDiameter)-specs.fieldRadius;

                spotFound=true;

                if (minDistanceFromCamera>0.0f) {
                    deltaX=specs.wrapLocation(curLocX,renderEngine.cameraLocX)-renderEngine.cameraLocX;
                    deltaY=specs.wrapLocation(curLocY,renderEngine.cameraLocY)-renderEngine.cameraLocY;
                    dist=(float)Math.Sqrt((double)((deltaX*deltaX)+(deltaY*deltaY)));
                    if (dist<minDistanceFromCamera) spotFound=false;
                }

                if (spotFound) {
                    if (behindItem!=null) {
                        deltaX=specs.wrapLocation(curLocX,behindItem.curLocX)-behindItem.curLocX;
                        deltaY=specs.wrapLocation(curLocY,behindItem.curLocY)-behindItem.curLocY;
                        ang=mathGetAngle(deltaX,deltaY);
                        ang-=behindItem.angleZ;
                        while (ang>180.0) ang-=360.0;
                        while (ang<-180.0) ang+=360.0;
                        // A spot is rejected when it lies within 80 degrees either side of
                        // behindItem's heading, so only spots off to the side or behind are
                        // accepted.
                        if ((ang<80.0) && (ang>-80.0)) spotFound=false;
                    }
                }

                for (int n=0;(n<numItems) && spotFound;n++) {
                    if (itemList[n]==this) continue;
                    if (itemList[n].type==itemType.none) continue;
                    if (itemList[n].type==itemType.demoShip) continue;

                    deltaX=specs.wrapLocation(itemList[n].curLocX,curLocX)-curLocX;
                    deltaY=specs.wrapLocation(itemList[n].curLocY,curLocY)-curLocY;

                    dist=(float)Math.Sqrt((double)((deltaX*deltaX)+(deltaY*deltaY)));
                    // Touching counts as a collision here (<=), while findCollision needs a
                    // strictly positive overlap.
                    if (dist<=(collisionRadius+itemList[n].collisionRadius)) {
                        spotFound=false;
                        n=numItems;
                    }
                }

                if (spotFound) return;

                remains--;
            }
        }
        
        /// <summary>
        /// Returns the index of the live item whose overlap with this one is deepest, or -1 when
        /// nothing overlaps. With radii 3 and 2 at a distance of 4 the depth is 1.
        /// </summary>
        public int findCollision(item[] itemList,int numItems) {
            int n,worst;
            float radius,deltaX,deltaY,deltaLen,worstDeltaLen;
            
            if (type==itemType.none) return(-1);
            if (type==itemType.demoShip) return(-1);
            
            worstDeltaLen=0.0f;
            worst=-1;
            
            for (n=0;n<numItems;n++) {
                if (itemList[n].type==itemType.none) continue;
                if (itemList[n].type==itemType.demoShip) continue;
                if (itemList[n]==this) continue;
                
                radius=itemList[n].collisionRadius+collisionRadius;
                deltaX=specs.wrapLocation(itemList[n].curLocX,curLocX)-curLocX;
                if ((deltaX>=radius) || (deltaX<=-radius)) continue;
                deltaY=specs.wrapLocation(itemList[n].curLocY,curLocY)-curLocY;
                if ((deltaY>=radius) || (deltaY<=-radius)) continue;
                
                deltaLen=(float)Math.Sqrt((double)((deltaX*deltaX)+(deltaY*deltaY)));
                // radius now holds the overlap depth, and only a depth above zero can replace the
                // current worst.
                radius-=deltaLen;
                if (radius>worstDeltaLen) {
                    worstDeltaLen=radius;
                    worst=n;
                }
            }
            
            if (worst<0) return(-1);
            return(worst);
        }
        
        /// <summary>
        /// Bounces this item and reflectItem off each other along the line between their centres.
        /// The reflection is done relative to their average velocity, which swaps the normal parts
        /// of their velocities.
        /// </summary>
        public void reflectCollision(item reflectItem,float elapsedTime) {
            float deltaX,deltaY,deltaLen,ndeltaX,ndeltaY,velX,velY,push;
            
            deltaX=specs.wrapLocation(reflectItem.curLocX,curLocX)-curLocX;
            deltaY=specs.wrapLocation(reflectItem.curLocY,curLocY)-curLocY;
            deltaLen=(float)Math.Sqrt((double)((deltaX*deltaX)+(deltaY*deltaY)));

            // Coincident centres give no normal to reflect along, so neither item changes.
            if (deltaLen==0.0f) return;

            // Only this item is stepped back by one move; reflectItem keeps its location.
            curLocX-=(velocityX*elapsedTime);
            curLocY-=(velocityY*elapsedTime);
            
                // get the average velocity of both items

            velX=(velocityX+reflectItem.velocityX)*0.5f;
            velY=(velocityY+reflectItem.velocityY)*0.5f;

                // normalize the delta

            ndeltaX=deltaX/deltaLen;
            ndeltaY=deltaY/deltaLen;

                // remove the basic velocity from this item

            velocityX-=velX;
            velocityY-=velY;

                // find the dot product of the normalize delta verse the velocity

            push=((velocityX*ndeltaX)+(velocityY*ndeltaY));
            // The normal component is doubled so that taking it away reverses it instead of
            // cancelling it. For example, (2,0) against a still item along x ends at (0,0), and
            // the other item ends at (2,0).
            push+=push;

                // reverse just that amount of velocity

            velocityX-=(push*ndeltaX);
            velocityY-=(push*ndeltaY);
            
                // tracking velocity

            targetX-=(push*ndeltaX);
            targetY-=(push*ndeltaY);
            
                // put the basic velocity back in

            velocityX+=velX;
            velocityY+=velY;

                // now for the reverse for the reflect item

            ndeltaX=-ndeltaX;
            ndeltaY=-ndeltaY;

                // remove the basic velocity from this remote

            reflectItem.velocityX-=velX;
            reflectItem.velocityY-=velY;

                // find the dot product of the normalize delta verse the velocity

            push=((reflectItem.velocityX*ndeltaX)+(reflectItem.velocityY*ndeltaY));
            push+=push;

                // reverse just that amount of velocity for the remote

            reflectItem.velocityX-=(push*ndeltaX);
            reflectItem.velocityY-=(push*ndeltaY);
            
                //  tracking veloctiy for the remote
                
            reflectItem.targetX-=(push*ndeltaX);
            reflectItem.targetY-=(push*ndeltaY);

                // put the basic velocity back in for the remote

            reflectItem.velocityX+=velX;
            reflectItem.velocityY+=velY;
        }

        /// <summary>
        /// Pushes the deepest overlapping neighbour away along the line from this item, up to 10
        /// times, and each neighbour moved then clears its own overlaps by recursion.
        /// </summary>
        public void removeOverlap(item[] itemList,int numItems) {
            int tryCount,index;
            float deltaX,deltaY,dist,radius,mv;
            
            if (type==itemType.none) return;
            if (type==itemType.demoShip) return;
            
            tryCount=10;
            
            while (tryCount>0) {
                index=findCollision(itemList,numItems);
                if (index>=0) {
                    deltaX=specs.wrapLocation(itemList[index].curLocX,curLocX)-curLocX;
                    deltaY=specs.wrapLocation(itemList[index].curLocY,curLocY)-curLocY;
                    dist=(float)Math.Sqrt((double)((deltaX*deltaX)+(deltaY*deltaY)));
                    
                    radius=itemList[index].collisionRadius+collisionRadius;
                    // The extra 2% moves the neighbour slightly past touching, so the same pair is
                    // not found again because of rounding.
                    mv=(radius-dist)*1.02f;
                    // Coincident centres give no direction, so the push goes along x.
                    if (dist==0.0f) {
                        deltaX=dist=1.0f;
                    }
                    
                    // Only the neighbour moves; this item stays where it is.
                    itemList[index].curLocX+=((deltaX*mv)/dist);
                    itemList[index].curLocY+=((deltaY*mv)/dist);
                    
                    itemList[index].removeOverlap(itemList,numItems);
                }

                if (index<0) return;

                tryCount--;
            }
        }
        
    }
}
