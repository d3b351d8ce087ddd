/*
 * Builds GL shader programs from GLSL source through OpenTK: each source is compiled into a shader
 * object, and both are linked into a program. Named uniforms are then set through a per-instance
 * location cache. Two shared programs are built once by classInit, which the constructor calls on
 * first use, so a current GL context is needed before the first shader is made. One is an unlit
 * program painting a flat colour; the other shades up to eight lights per fragment. Any compile or
 * link failure leaves programID at -1, which activate and isGood check.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace rendering.platform
{
	/// <summary>
	/// Owns one linked GL program, its two shader objects and a cache of variable locations;
	/// programID stays -1 when building failed.
	/// </summary>
	public class myShader
	{
		// shader programs
		private const string genericNoLightsVS =
			"\r\n" +
			"#version 130\r\n" +
			"\r\n" +
			"in vec3 in_position;\r\n" +
			"\r\n" +
			"uniform mat4 mvpMatrix;\r\n" +
			"\r\n" +
			"void main(void)\r\n" +
			"{\r\n" +
			"	gl_Position = mvpMatrix * vec4(in_position, 1);\r\n" +
			"}\r\n"
		;
		/// <summary>
		/// Passes the eye-space position and normal to the fragment stage; normalMatrix is applied
		/// to normals and mvpMatrix gives the clip position, so the caller sets all three matrices.
		/// </summary>
		private const string genericLightingVS =
			"\r\n" +
			"#version 130\r\n" +
			"\r\n" +
			"in vec3 in_position;\r\n" +
			"in vec3 in_normal;\r\n" +
			"\r\n" +
			"out vec3 var_Vertex;\r\n" +
			"out vec3 var_Normal;\r\n" +
			"\r\n" +
			"uniform mat3 normalMatrix;\r\n" +
			"uniform mat4 mvMatrix;\r\n" +
			"uniform mat4 mvpMatrix;\r\n" +
			"\r\n" +
			"void main(void)\r\n" +
			"{\r\n" +
			"	// convert the position from vec3 to vec4\r\n" +
			"	vec4 newPosition = vec4(in_position, 1);\r\n" +
			"\r\n" +
			"	// apply matrix transforms\r\n" +
			"	var_Vertex = (mvMatrix * newPosition).xyz;\r\n" +
			"	var_Normal = normalize(normalMatrix * in_normal);\r\n" +
			"	gl_Position = mvpMatrix * newPosition;\r\n" +
			"}\r\n"
		;
		/// <summary>
		/// Fills every fragment with uni_MatColor, with no lighting.
		/// </summary>
		private const string genericNoLightsFS =
			"\r\n" +
			"#version 130\r\n" +
			"\r\n" +
			"out vec4 out_frag_color;\r\n" +
			"\r\n" +
			"// material attributes\r\n" +
			"uniform vec4 uni_MatColor;\r\n" +
			"\r\n" +
			"void main(void)\r\n" +
			"{\r\n" +
			"	out_frag_color = uni_MatColor;\r\n" +
			"}\r\n"
		;
		/// <summary>
		/// Sums a global ambient term with diffuse light and, when uni_MatShininess is non-zero,
		/// specular light. It covers uni_NumLights entries of the eight-slot arrays, so the count
		/// ranges 0 to 8. Attenuation is 1/(c + l·d + q·d²): with (1, 0, 0.25) at distance 2 it is
		/// 1/(1 + 0 + 1) = 0.5. A spotlight exponent of 0 turns the cone off; otherwise fragments
		/// outside the cutoff cosine get no light from it.
		/// </summary>
		private const string genericLightingFS =
			"\r\n" +
			"#version 130\r\n" +
			"\r\n" +
			"in vec3 var_Vertex;\r\n" +
			"in vec3 var_Normal;\r\n" +
			"\r\n" +
			"out vec4 out_frag_color;\r\n" +
			"\r\n" +
			"// lighting attributes (color values are the product of the light source and the material)\r\n" +
			"uniform int uni_NumLights;\r\n" +
			"uniform vec3 uni_LightAttenuation[8]; // {constant,linear,quadratic} attenuation\r\n" +
			"uniform vec3 uni_LightPosition[8];\r\n" +
			"uniform vec3 uni_LightDiffuse[8];\r\n" +
			"uniform vec3 uni_LightSpecular[8];\r\n" +
			"uniform vec3 uni_LightAmbient; // one global ambient light with no attenuation\r\n" +
			"\r\n" +
			"// spotlight attributes (0.0 for the exponent indicates no spotlight effect)\r\n" +
			"uniform float uni_SpotlightCosCutoff[8]; // cosine of the cutoff angle\r\n" +
			"uniform float uni_SpotlightExponent[8];\r\n" +
			"uniform vec3 uni_SpotlightDirection[8];\r\n" +
			"\r\n" +
			"// material attributes (lighting attributes are already multiplied into the light sources)\r\n" +
			"uniform float uni_MatShininess;\r\n" +
			"uniform float uni_MatAlpha;\r\n" +
			"\r\n" +
			"void main(void)\r\n" +
			"{\r\n" +
			"	// we are in eye coordinates, so the eye position is {0,0,0}, meaning that the vertex\r\n" +
			"	// (normalized) is also the eye direction, and the negative is the direction to the eye\r\n" +
			"	vec3 dirToEye = normalize(-var_Vertex);\r\n" +
			"\r\n" +
			"	vec3 colorFinal = uni_LightAmbient;\r\n" + 
			"	for (int loop = 0; loop < uni_NumLights; loop++)\r\n" +
			"	{\r\n" +
			"		vec3 lightDir = normalize(uni_LightPosition[loop] - var_Vertex);\r\n" +
			"		vec3 reflectDir = normalize(-reflect(lightDir, var_Normal));\r\n" +
			"\r\n" +
			"		// determine the attenuation\r\n" +
			"		float distance = length(uni_LightPosition[loop] - var_Vertex);\r\n" +
			"		float attenuation = 1.0 / (\r\n" +
			"			uni_LightAttenuation[loop].x + // constant\r\n" +
			"			uni_LightAttenuation[loop].y * distance + // linear\r\n" +
			"			uni_LightAttenuation[loop].z * distance * distance); // quadratic\r\n" +
			"\r\n" +
			"		// apply spotlight effect\r\n" +
			"		if (uni_SpotlightExponent[loop] != 0.0)\r\n" +
			"		{\r\n" +
			"			float spotEffect = dot(-lightDir, normalize(uni_SpotlightDirection[loop]));\r\n" +
			"			if (spotEffect < uni_SpotlightCosCutoff[loop])\r\n" +
			"				attenuation = 0.0;\r\n" +
			"			else\r\n" +
			"				attenuation *= pow(spotEffect, uni_SpotlightExponent[loop]);\r\n" +
			"		}\r\n" +
			"\r\n" +
			"		// apply diffuse and specular\r\n" +
			"		if (uni_MatShininess == 0.0)\r\n" +
			"			colorFinal += attenuation * (\r\n" +
			"				uni_LightDiffuse[loop] * max(dot(var_Normal, lightDir), 0.0));\r\n" +
			"		else\r\n" +
			"			colorFinal += attenuation * (\r\n" +
			"				uni_LightDiffuse[loop] * max(dot(var_Normal, lightDir), 0.0) +\r\n" +
			"				uni_LightSpecular[loop] * pow(max(dot(reflectDir, dirToEye), 0.0), uni_MatShininess));\r\n" +
			"	}\r\n" +
			"\r\n" +
			"	// set the final color, adding in the alpha channel\r\n" +
			"	// (no need to clamp the values; they will automatically clamp)\r\n" +
			"	//out_frag_color = clamp(vec4(colorFinal, uni_MatAlpha), 0.0, 1.0);\r\n" +
			"	out_frag_color = vec4(colorFinal, uni_MatAlpha);\r\n" +
			"}\r\n"
		;

		//
		// class variables
		//

		public static myShader genericShaderNoLights;
		/// <summary>
		/// Both shared programs stay null until classInit runs.
		/// </summary>
		public static myShader genericShaderLighting;

		//
		// instance variables
		//

		public int programID = -1;
		/// <summary>
		/// -1 means no shader object, either because no source was given or because compiling
		/// failed and the object was deleted.
		/// </summary>
		private int vertexID = -1;
		private int fragmentID = -1;
		/// <summary>
		/// Maps names to locations for this program. Uniform and attribute lookups share it, so a
		/// name cached by one is returned by the other. Failed lookups (-1) are not cached.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, int> Variables = new System.Collections.Generic.Dictionary<string, int>();

		//
		// class initialization
		//

		private static bool classIsInitialized = false;
		public static void classInit()
		{
			// just do this once
			if (classIsInitialized)
				return;
			// The flag is set before the constructors below run, because each constructor calls
			// classInit while it is false; setting it afterwards would recurse without end.
			classIsInitialized = true;

			// create shaders
			genericShaderNoLights = new myShader(genericNoLightsVS, genericNoLightsFS);
			genericShaderLighting = new myShader(genericLightingVS, genericLightingFS);
		}
		
		//
		// constructor/destructor
		//
		
		public myShader(string vertexSource, string fragSource)
		{
			// the class might not have been initialized yet
			if (!classIsInitialized)
				classInit();

			Variables.Clear();

			int result;

			// create and compile the vertex shader (if available)
			if (vertexSource != null)
			{
				vertexID = GL.CreateShader(ShaderType.VertexShader);
				GL.ShaderSource(vertexID, vertexSource);
				GL.CompileShader(vertexID);
				GL.GetShader(vertexID, ShaderParameter.CompileStatus, out result);
				// When compilation fails, the log is shown, the GL shader object is deleted and the
				// ID is set to -1 so the shader is not attached.
				if (result != 1)
				{
					Console.WriteLine(GL.GetShaderInfoLog(vertexID));
					GL.DeleteShader(vertexID);
					vertexID = -1;
				}
			}
			else
				vertexID = -1;

			// create and compile the fragment shader (if available)
			if (fragSource != null)
			{
				fragmentID = GL.CreateShader(ShaderType.FragmentShader);
				GL.ShaderSource(fragmentID, fragSource);
				GL.CompileShader(fragmentID);
				GL.GetShader(fragmentID, ShaderParameter.CompileStatus, out result);
				if (result != 1)
				{
					Console.WriteLine(GL.GetShaderInfoLog(fragmentID));
					GL.DeleteShader(fragmentID);
					fragmentID = -1;
				}
			}
			else
				fragmentID = -1;


			// create the program
			programID = GL.CreateProgram();

			// attach shaders
			if (vertexID != -1)
				GL.AttachShader(programID, vertexID);
			if (fragmentID != -1)
				GL.AttachShader(programID, fragmentID);

			// link the program
			GL.LinkProgram(programID);
			GL.GetProgram(programID, GetProgramParameterName.LinkStatus, out result);
			// A program without both shaders fails too: some drivers link it, but it has none of
			// the attributes the renderer binds.
			if (result != 1 || vertexID == -1 || fragmentID == -1)
			{
				Console.WriteLine(GL.GetProgramInfoLog(programID));

				// The program and its shaders are deleted. A program ID of -1 makes activate do
				// nothing and makes isGood return false.
				GL.DeleteProgram(programID);
				if (vertexID != -1)
					GL.DeleteShader(vertexID);
				if (fragmentID != -1)
					GL.DeleteShader(fragmentID);
				programID = -1;
			}
		}

		//
		// methods
		//

		public int getVariableLocation(string name)
		{
			// A cached location is returned without a GL call; a name not found is queried again,
			// and reported again, on every call.
			if (Variables.ContainsKey(name))
				return Variables[name];

			// GL gives -1 for a name that is not an active uniform of the program, which includes
			// uniforms the compiler dropped as unused.
			int loc = GL.GetUniformLocation(programID, name);
			if (loc != -1)
			{
				Variables.Add(name, loc);
			}
			else
				Console.WriteLine("Failed to retrieve variable Location." + Environment.NewLine + "Variable Name not found.", "Error");

			return loc;
		}
		/// <summary>
		/// The same caching lookup, used for vertex shader inputs such as in_position and
		/// in_normal.
		/// </summary>
		public int getAttributeLocation(string name)
		{
			if (Variables.ContainsKey(name))
				return Variables[name];

			int loc = GL.GetAttribLocation(programID, name);
			if (loc != -1)
			{
				Variables.Add(name, loc);
			}
			else
				Console.WriteLine("Failed to retrieve attribute Location." + Environment.NewLine + "Attribute Name not found.", "Error");

			return loc;
		}

		/// <summary>
		/// Like every setter below, this writes to whichever program GL has current, so activate
		/// must be called first; an unknown name makes it do nothing.
		/// </summary>
		public void setVariableInt(string name, int value)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform1(loc, value);
		}
		/// <summary>
		/// numEntries counts array elements, and value must hold at least that many ints.
		/// </summary>
		public void setVariableIntArray(string name, int numEntries, int[] value)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform1(loc, numEntries, value);
		}
		public void setVariableFloat(string name, float value)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform1(loc, value);
		}
		public void setVariableFloatArray(string name, int numEntries, float[] value)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform1(loc, numEntries, value);
		}
		public void setVariableVec2(string name, float x, float y)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform2(loc, x, y);
		}
		/// <summary>
		/// With a count of 1 only the first two floats are read; the array setters pass numEntries
		/// instead.
		/// </summary>
		public void setVariableVec2(string name, float[] vec2)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform2(loc, 1, vec2);
		}
		public void setVariableVec3(string name, float x, float y, float z)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform3(loc, x, y, z);
		}
		public void setVariableVec3(string name, float[] vec3)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform3(loc, 1, vec3);
		}
		/// <summary>
		/// numEntries counts vec3 elements, not floats: three lights for uni_LightPosition means
		/// numEntries 3 and nine floats.
		/// </summary>
		public void setVariableVec3Array(string name, int numEntries, float[] vec3)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform3(loc, numEntries, vec3);
		}
		public void setVariableVec4(string name, float[] vec4)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform4(loc, 1, vec4);
		}
		public void setVariableVec4Array(string name, int numEntries, float[] vec4)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.Uniform4(loc, numEntries, vec4);
		}
		/// <summary>
		/// The matrix is read untransposed, so the array holds 9 floats in column-major order; the
		/// four-by-four version reads 16 the same way.
		/// </summary>
		public void setVariableMatrix3(string name, float[] matrix)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.UniformMatrix3(loc, 1, false, matrix);
		}
		public void setVariableMatrix4(string name, float[] matrix)
		{
			int loc = getVariableLocation(name);
			if (loc != -1)
				GL.UniformMatrix4(loc, 1, false, matrix);
		}

		public void activate()
		{
			// With a failed program nothing is bound, and whatever program was current stays in
			// use.
			if (programID != -1)
				GL.UseProgram(programID);
		}
		public static void deactivate()
		{
			// Program 0 unbinds any program; the method is static because it touches no instance
			// state.
			GL.UseProgram(0);
		}

		// just makes sure the program linked successfully
		public bool isGood()
		{
			// True exactly when linking succeeded with both shaders compiled.
			if (programID == -1)
				return false;

			return true;
		}
	}
}
