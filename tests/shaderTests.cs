/*
 * Checks the GL programs that shaderSetup keeps in non-public static myShader fields, reading them
 * by reflection, and checks which of them materials are given when drawn. Each test runs its body
 * through fixture.run, and the GL work happens inside that call. Where compiler or uniform
 * messages matter, Console.Out is swapped for a StringWriter around the call. It is restored
 * before any assertion, and the asserts then search the captured text.
 */
using System;
using System.IO;
using System.Reflection;
using OpenTK.Graphics.OpenGL;
using rendering.core;
using rendering.model;
using rendering.platform;
using Xunit;

namespace game.tests
{
	// The shaders are read from source-data/shaders: from tests/bin/Debug/net48 that is myFile's
	// ../../../../source-data, the repository's own folder.
	[Collection("game")]
	public class shaderTests
	{
		private gameFixture fixture;

		public shaderTests(gameFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Reads one shaderSetup field by its exact name. A name with no matching field makes
		/// GetField return null, and the GetValue call then throws.
		/// </summary>
		static myShader program(string name)
		{
			return (myShader)typeof(shaderSetup).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		[Fact]
		public void everyProgramCompilesAndLinks()
		{
			fixture.run(() => {
			int count = 0;
			foreach (FieldInfo field in typeof(shaderSetup).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
			{
				// Only fields typed myShader are counted, so other static fields of shaderSetup do
				// not affect the total.
				if (field.FieldType != typeof(myShader)) continue;
				myShader shader = (myShader)field.GetValue(null);
				// a source that is missing or fails to compile is left out, and the program may
				// still link, so both shaders must be attached
				int attached = 0;
				// attached stays 0 when isGood is false. A bad program therefore fails with the
				// field name as the message, and the GL query is never run on it.
				if (shader.isGood()) GL.GetProgram(shader.programID, GetProgramParameterName.AttachedShaders, out attached);
				Assert.True(attached == 2, field.Name);
				count++;
			}
			// The count pins the number of myShader fields, so adding or removing a program means
			// changing this number.
			Assert.Equal(34, count);
			});
		}

		[Fact]
		public void aShaderThatFailsToCompileIsNotGoodAndShowsItsError()
		{
			fixture.run(() => {
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			// The vertex source reads an undeclared name, so it cannot compile. The assertion
			// looks for that name in the captured console text.
			myShader broken = new myShader("#version 130\nvoid main() { gl_Position = missingValue; }\n",
				"#version 130\nvoid main() { gl_FragColor = vec4(1.0); }\n");
			Console.SetOut(console);

			Assert.False(broken.isGood());
			Assert.Contains("missingValue", log.ToString());
			});
		}

		[Fact]
		public void reflectRefractAndIconMaterialsDrawWithTheirPrograms()
		{
			fixture.run(() => {
			// two texture slots are marked loaded by hand
			shaderSetup.reflectTextureIndex = readyTexture("reflect.jpg");
			int iconTexture = readyTexture("icon.png");

			mdlModel model = new mdlModel();
			mdlMaterial[] materials = new mdlMaterial[4];
			// Each pass adds one material and one 3D rect group whose materialIndex is i.
			for (int i = 0; i < 4; i++)
			{
				int index = model.addNewMaterial();
				materials[i] = model.materialArray[index];
				index = model.addRect3D(1, 1, 1, -1, true);
				model.groupArray[index].materialIndex = i;
				materials[i].materialShininess = 60;
			}
			// Each material sets one feature: reflection, a refractive index, or a ui button
			// request. The asserts below expect these to select the reflect, refract and icon
			// programs.
			materials[0].materialReflect = 1;
			materials[1].materialRefractiveIndex = 1.03f;
			materials[2].shaderType = shaderSetup.shaderRequest.uiButton;
			materials[3].shaderType = shaderSetup.shaderRequest.uiButtonHilite;
			materials[2].textureIndexDiffuse = materials[3].textureIndexDiffuse = iconTexture;
			model.setReadyState();

			// every uniform the program is sent must be one it reads
			StringWriter log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(log);
			// Rendering is what picks each material's program, so useShader is only checked after
			// this call.
			new renderer(1, 1).renderModel(model);
			Console.SetOut(console);

			Assert.Same(program("shader_reflect_noMaps"), materials[0].shader.useShader);
			Assert.Same(program("shader_refract_noMaps"), materials[1].shader.useShader);
			Assert.Same(program("shader_ui_icon"), materials[2].shader.useShader);
			Assert.Same(program("shader_ui_icon"), materials[3].shader.useShader);
			Assert.DoesNotContain("not found", log.ToString());
			});
		}

		static int readyTexture(string fileName)
		{
			// Gets a slot for the file name from textures. By reflection it then puts a new
			// myTexture in that slot and marks it readyToRender, so the renderer treats it as
			// loaded without reading the file.
			int index = textures.getIndex(null, fileName, false, true, false, false);
			Type table = typeof(textures);
			((myTexture[])table.GetField("textureArray", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[index] = new myTexture();
			((textures.textureState[])table.GetField("textureStatus", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null))[index] = textures.textureState.readyToRender;
			return index;
		}
	}
}
