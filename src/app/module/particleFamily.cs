/*
 * Manages a fixed pool of 64 particles that spawn at a shared origin and radius, reusing inactive
 * slots instead of allocating new ones. numMembers tracks how many slots are active, so
 * processFamily and renderFamily can stop scanning once they have seen that many.
 */
using app.core;
using app.module;
using rendering.core;
using rendering.model;

namespace app.module { 
  class particleFamily {

    //constants
    const int maxMembers = 64;
    
    public int numMembers;
    
    public float radiusSize, locationX, locationY, locationZ;
        
    /// <summary>
    /// All slots are allocated by the constructors; the pool never grows.
    /// </summary>
    particle[] memberList = new particle[maxMembers];

    public particleFamily (float radius, float locX, float locY, float locZ) {
      numMembers = 0;
      radiusSize = radius;
      locationX = locX;
      locationY = locY; 
      locationZ = locZ; 
      for (int i=0; i<maxMembers; i++) {
        memberList[i] = new particle ();
      }
    }

    public particleFamily () {	
      numMembers = 0;
      radiusSize = 0;
      locationX = 0;
      locationY = 0; 
      locationZ = 0; 
      for (int i=0; i<maxMembers; i++) {
        memberList[i] = new particle ();
      }
    }
    
    /// <summary>
    /// Sets every slot to null. reset and initiateParticle dereference slots without checks, so
    /// they must not be called after this.
    /// </summary>
    public void dispose () {
      for (int i=0; i<maxMembers; i++) {
        if (memberList[i] != null) {
          memberList[i] = null;
        }
      }
    }
    
    public void reset () {
      numMembers = 0;
      for (int i=0; i<maxMembers; i++) {
        memberList[i].active = false;
      }
    }

    public void setSpecs (float radius, float locX, float locY, float locZ) {
      radiusSize = radius;
      locationX = locX;
      locationY = locY; 
      locationZ = locZ; 
    }

    /// <summary>
    /// Takes the first inactive slot. When all 64 slots are active, the request is dropped silently
    /// and numMembers is unchanged.
    /// </summary>
    public void initiateParticle (particle.particleType theType, float radius, float locX, float locY, float locZ) {
      int i = 0;
      while (i<maxMembers && memberList[i].active) i++; 
      if (i>=maxMembers) return;
      numMembers++;
      memberList[i].initiateParticle (theType, radius, locX, locY, locZ);
    }

    public void initiateParticle (particle.particleType theType) {
      initiateParticle (theType, radiusSize, locationX, locationY, locationZ);
    }

    public void processFamily (float elapsedTime) {
      // m counts the active slots still to visit. For example, with active particles in slots 0
      // and 5 only, the loop stops after slot 5. A particle that deactivates during processing
      // lowers numMembers at once.
      for (int m=numMembers, i=0; m>0 && i<maxMembers; i++) {
        if (memberList[i].active) {
          memberList[i].processParticle (elapsedTime);
          if (!memberList[i].active) numMembers--;
          m--;
        }
      }
    }

    public void renderFamily (renderer renderEngine) {
      if (numMembers <= 0) return;
      // Lights are chosen once for the whole family at its location, not for each particle.
      renderEngine.activeLights.setLightsForLocation (renderEngine.activeCamera, specs.maxLights, locationX, locationY, locationZ);
      
      for (int m=numMembers, i=0; m>0 && i<maxMembers; i++) {
        if (memberList[i].active) {
          memberList[i].renderParticle (renderEngine, false);
          m--;
        }
      }
    }
  }
}
