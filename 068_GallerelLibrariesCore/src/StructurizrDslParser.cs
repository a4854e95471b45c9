using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Parses Structurizr DSL (a .dsl file format) into a C4ImportModel.
	/// Structurizr DSL is the source format for C4 diagrams — officially supported by the Structurizr tooling ecosystem.
	///
	/// Supports: workspace { model { ... } views { ... } }, person, softwareSystem, container,
	/// deploymentEnvironment, deploymentNode, and containerInstance blocks.
	/// Relationships: source -> target "label" [technology].
	/// Diagram type from view declarations: systemLandscape, systemContext, container, component, deployment, dynamic.
	/// </summary>
	public class StructurizrDslParser : IC4DiagramFormatParser
	{
		public C4SourceFormat Format => C4SourceFormat.StructurizrDsl;

		/// <summary>
		/// Parsing state machine.
		/// </summary>
		private enum ParserState
		{
			Global,
			Workspace,
			Model,
			SoftwareSystem,
			DeploymentEnvironment,
			DeploymentNode,
			Views,
			ViewDefinition
		}

		/// <summary>
		/// A block frame on the parser stack. Tracks what DSL block we're inside of
		/// so we can properly nest parsing (e.g. workspace > model > softwareSystem).
		/// </summary>
		private sealed class BlockFrame
		{
			/// <summary>The parser state for this block.</summary>
			public ParserState State { get; init; }

			/// <summary>
			/// The alias of the element that owns this block (e.g. a software system or deployment node alias).
			/// Null when no owning element exists (e.g. at workspace or model level).
			/// </summary>
			public string Alias { get; init; }
		}

		public C4ImportModel Parse(string input)
		{
			if (string.IsNullOrWhiteSpace(input))
				throw new ArgumentException("Input cannot be null or empty.", nameof(input));

			var model = new C4ImportModel();
			var blockStack = new Stack<BlockFrame>();
			blockStack.Push(new BlockFrame { State = ParserState.Global });

			var viewTypes = new List<C4DiagramType>();

			// Track implicitly-declared softwareSystem alias for use with brace notation.
			string pendingSoftwareSystemAlias = null;

			// Track whether we found any workspace declaration at all — guards against inputs
			// that have no structurizr dsl structure (e.g. a PlantUML file passed by mistake).
			var workspaceFound = false;

			// "\r\n" is listed first so that a Windows line ending is split once, not into a line
			// plus an empty line. Empty lines are skipped below anyway.
			var lines = input.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);

			for (var lineIndex = 0; lineIndex < lines.Length; lineIndex++)
			{
				var raw = lines[lineIndex];
				var trimmed = raw.Trim();

				// Skip empty lines and comments
				if (string.IsNullOrWhiteSpace(trimmed) || trimmed.StartsWith("//"))
					continue;

				// Strip inline comments
				var commentIndex = trimmed.IndexOf("//", StringComparison.Ordinal);
				// An index of 0 was already skipped above as a whole-line comment. Any later "//"
				// cuts the rest of the line, including a "//" that sits inside a quoted string.
				if (commentIndex > 0)
					trimmed = trimmed[..commentIndex].Trim();

				var currentState = blockStack.Peek().State;

				// Handle closing braces
				if (trimmed == "}" || trimmed.EndsWith('}'))
				{
					// Every '}' on the line closes one block, so "}}" pops two frames. Braces
					// inside quoted strings are counted as well.
					var closers = trimmed.Count(c => c == '}');

					// Handle partial content before the closing brace
					var content = trimmed.TrimEnd('}').Trim();
					if (!string.IsNullOrEmpty(content))
					{
						ProcessLine(content, model, blockStack, viewTypes, lines, lineIndex, ref pendingSoftwareSystemAlias, ref workspaceFound);
					}

					for (var i = 0; i < closers; i++)
					{
						// The Global frame at the bottom is never popped. Extra closing braces are
						// therefore ignored, and Peek always has a frame to return.
						if (blockStack.Count > 1) blockStack.Pop();
					}

					continue;
				}

				// In an alias-only SS declaration (pending brace), the next content line should be '{'.
				// If it is, convert the Actor to a Boundary and push the SS block onto the stack.
				if (pendingSoftwareSystemAlias is not null)
				{
					// A softwareSystem declared without a brace stays an Actor unless the very
					// next content line starts with '{'. Blank and comment lines in between do not
					// clear the pending alias, because they are skipped before this point.
					if (trimmed.StartsWith('{'))
					{
						// Get parent alias BEFORE pushing the SS block (at this point, top of stack is the parent scope).
						ConvertPendingActorToBoundary(model, pendingSoftwareSystemAlias, blockStack);
						// The alias is cleared before any content after the brace is processed, so
						// a nested bare softwareSystem on the same line can set a new pending
						// alias.
						pendingSoftwareSystemAlias = null;

						// Content may follow the brace: e.g. "{ a = container ... }"
						var afterOpen = trimmed[1..].Trim();
						if (!string.IsNullOrEmpty(afterOpen))
							ProcessLine(afterOpen, model, blockStack, viewTypes, lines, lineIndex, ref pendingSoftwareSystemAlias, ref workspaceFound);
						continue;
					}

					// Not a brace line — this SS was a leaf assignment, not a block. Clear the flag.
					pendingSoftwareSystemAlias = null;
				}

				// Process the line
				ProcessLine(trimmed, model, blockStack, viewTypes, lines, lineIndex, ref pendingSoftwareSystemAlias, ref workspaceFound);
			}

			if (!workspaceFound)
				throw new C4MermaidParseException(
					"No valid Structurizr DSL workspace found. Expected the input to contain a 'workspace' declaration (e.g. 'workspace { model { ... } }').");

			// Relationships and deployment boundaries alone do not count as content. Persons,
			// containers and any boundary, including deployment boundaries, satisfy this check.
			if (model.Actors.Count == 0 && model.Containers.Count == 0 && model.Boundaries.Count == 0)
				throw new C4MermaidParseException(
					"The Structurizr DSL workspace was parsed but contains no elements (no persons, software systems, or containers). Add model elements inside the 'model { }' block.");

			// The diagram type is decided after all lines are read, so a view declared anywhere in
			// the file can influence it.
			model.DiagramType = DetermineDiagramType(viewTypes);

			return model;
		}

		private static void ProcessLine(
			string trimmed,
			C4ImportModel model,
			Stack<BlockFrame> blockStack,
			List<C4DiagramType> viewTypes,
			string[] lines,
			int lineIndex,
			ref string pendingSoftwareSystemAlias,
			ref bool workspaceFound)
		{
			var currentFrame = blockStack.Peek();

			switch (currentFrame.State)
			{
				case ParserState.Global:
					TryHandleWorkspaceDeclaration(trimmed, model, blockStack);
					// A workspace counts as found only when its frame was pushed. That requires
					// the '{' on the same line as the keyword, so "workspace" with the brace on
					// the next line is never recognised.
					if (blockStack.Peek().State != ParserState.Global)
						workspaceFound = true;
					break;

				case ParserState.Workspace:
					TryHandleWorkspaceContent(trimmed, model, blockStack);
					break;

				case ParserState.Model:
					TryHandleModelContent(trimmed, model, blockStack, lines, lineIndex, ref pendingSoftwareSystemAlias);
					break;

				case ParserState.SoftwareSystem:
					TryHandleSoftwareSystemContent(trimmed, model, blockStack, lines, lineIndex, ref pendingSoftwareSystemAlias);
					break;

				case ParserState.DeploymentEnvironment:
				case ParserState.DeploymentNode:
					TryHandleDeploymentContent(trimmed, model, blockStack);
					break;

				case ParserState.Views:
					TryHandleViewsContent(trimmed, blockStack, viewTypes);
					break;

				// Lines inside a view definition, such as include or autoLayout, are ignored. Only
				// their closing braces matter, and those are handled in the Parse loop.
				case ParserState.ViewDefinition:
				default:
					break;
			}
		}

		// -------------------------------------------------------------------------
		// Block handlers
		// -------------------------------------------------------------------------

		/// <summary>
		/// Handles top-level declarations at <see cref="ParserState.Global"/> level.
		/// Matches 'workspace' optionally followed by a quoted title, then an open brace.
		/// Example: <c>workspace "Claims Processing" "Insurance claims processing" {</c>
		/// </summary>
		private static void TryHandleWorkspaceDeclaration(string trimmed, C4ImportModel model, Stack<BlockFrame> blockStack)
		{
			var workspaceMatch = WorkspaceRegex.Match(trimmed);
			if (!workspaceMatch.Success) return;

			// When the quoted title has a second quoted string, only the first is used as the
			// title.
			var titlePart = workspaceMatch.Groups[1].Value.Trim();
			var quotedTitleMatch = QuotedStringRegex.Match(titlePart);
			if (quotedTitleMatch.Success)
				model.DiagramTitle = quotedTitleMatch.Groups[1].Value;

			// The captured group holds everything after "workspace", so the brace check runs on
			// that text. A title containing '{' inside quotes would also open the block.
			if (titlePart.Contains('{'))
				blockStack.Push(new BlockFrame { State = ParserState.Workspace });
		}

		/// <summary>Handles directives inside a <c>workspace { }</c> block.</summary>
		private static void TryHandleWorkspaceContent(string trimmed, C4ImportModel model, Stack<BlockFrame> blockStack)
		{
			var nameMatch = NameDirectiveRegex.Match(trimmed);
			if (nameMatch.Success)
			{
				// A name directive overrides any title taken from the workspace line, because it
				// is read later.
				model.DiagramTitle = nameMatch.Groups[1].Value;
				return;
			}

			// This is a prefix match, so any word starting with "model" opens the model block when
			// the line has a '{'. Without a brace on the same line no frame is pushed, and the
			// following lines stay at workspace level.
			if (trimmed.StartsWith("model", StringComparison.OrdinalIgnoreCase))
			{
				if (trimmed.Contains('{'))
					blockStack.Push(new BlockFrame { State = ParserState.Model });
				return;
			}

			if (trimmed.StartsWith("views", StringComparison.OrdinalIgnoreCase))
			{
				if (trimmed.Contains('{'))
					blockStack.Push(new BlockFrame { State = ParserState.Views });
			}
		}

		/// <summary>
		/// Handles content inside the <c>model { }</c> block: element declarations, deployment blocks, and relationships.
		/// </summary>
		private static void TryHandleModelContent(
			string trimmed,
			C4ImportModel model,
			Stack<BlockFrame> blockStack,
			string[] lines,
			int lineIndex,
			ref string pendingSoftwareSystemAlias)
		{
			// Relationships are tried first. A relationship line never matches the assignment
			// pattern, since it has no '=', so the order mainly saves the regex work.
			if (TryHandleRelationship(trimmed, model))
				return;

			// Deployment sections defined at model level (not inside softwareSystem)
			if (TryHandleDeploymentKeyword(trimmed, model, blockStack, parentBoundaryAlias: null))
				return;

			var depth = blockStack.Count;

			var assignmentMatch = AssignmentRegex.Match(trimmed);
			if (assignmentMatch.Success)
			{
				var varName = assignmentMatch.Groups[1].Value;
				var keyword = assignmentMatch.Groups[2].Value;
				var remainder = assignmentMatch.Groups[3].Value.Trim();

				TryHandleAssignment(varName, keyword, remainder, model, blockStack, parentBoundaryAlias: null,
					lines, lineIndex, ref pendingSoftwareSystemAlias);
			}

			// A block that no handler opened still gets its own frame, so its closing brace
			// pops only that frame.
			if (blockStack.Count == depth && trimmed.Contains('{'))
				blockStack.Push(new BlockFrame { State = ParserState.Model });
		}

		/// <summary>Handles content inside a <c>softwareSystem name { }</c> block (sub-element declarations).</summary>
		private static void TryHandleSoftwareSystemContent(
			string trimmed,
			C4ImportModel model,
			Stack<BlockFrame> blockStack,
			string[] lines,
			int lineIndex,
			ref string pendingSoftwareSystemAlias)
		{
			var ssAlias = blockStack.Peek().Alias;

			if (TryHandleRelationship(trimmed, model))
				return;

			var enclosing = blockStack.Peek();
			var depth = blockStack.Count;

			var assignmentMatch = AssignmentRegex.Match(trimmed);
			if (assignmentMatch.Success)
			{
				var varName = assignmentMatch.Groups[1].Value;
				var keyword = assignmentMatch.Groups[2].Value;
				var remainder = assignmentMatch.Groups[3].Value.Trim();

				TryHandleAssignment(varName, keyword, remainder, model, blockStack, parentBoundaryAlias: ssAlias,
					lines, lineIndex, ref pendingSoftwareSystemAlias);
			}

			// A block that no handler opened, such as a container or component with a body, gets
			// a frame in the enclosing scope, so its closing brace pops only that frame.
			if (blockStack.Count == depth && trimmed.Contains('{'))
				blockStack.Push(new BlockFrame { State = enclosing.State, Alias = enclosing.Alias });
		}

		/// <summary>
		/// Routes a variable assignment line (<c>varName = keyword remainder</c>) to the appropriate DSL element handler.
		/// </summary>
		private static void TryHandleAssignment(
			string varName,
			string keyword,
			string remainder,
			C4ImportModel model,
			Stack<BlockFrame> blockStack,
			string parentBoundaryAlias,
			string[] lines,
			int lineIndex,
			ref string pendingSoftwareSystemAlias)
		{
			if (keyword.Equals("person", StringComparison.OrdinalIgnoreCase))
			{
				HandlePersonDeclaration(varName, remainder, model, C4ImportActorKind.Person);
				return;
			}

			if (keyword.Equals("person_ext", StringComparison.OrdinalIgnoreCase))
			{
				HandlePersonDeclaration(varName, remainder, model, C4ImportActorKind.ExternalPerson);
				return;
			}

			if (keyword.Equals("softwareSystem", StringComparison.OrdinalIgnoreCase)
				|| keyword.Equals("softwaresystem", StringComparison.OrdinalIgnoreCase))
			{
				HandleSoftwareSystemDeclaration(varName, remainder, model, blockStack, lines, lineIndex,
					ref pendingSoftwareSystemAlias);
				return;
			}

			if (keyword.Equals("container", StringComparison.OrdinalIgnoreCase))
			{
				HandleContainerDeclaration(varName, remainder, model, parentBoundaryAlias);
				return;
			}

			if (keyword.Equals("deploymentEnvironment", StringComparison.OrdinalIgnoreCase))
			{
				HandleDeploymentEnvironmentDeclaration(varName, remainder, model, blockStack);
				return;
			}

			if (keyword.Equals("deploymentNode", StringComparison.OrdinalIgnoreCase))
			{
				HandleDeploymentNodeDeclaration(varName, remainder, model, blockStack);
			}
		}

		/// <summary>Handles element declarations for 'person' and 'person_ext' with the specified actor kind.</summary>
		private static void HandlePersonDeclaration(
			string varName,
			string remainder,
			C4ImportModel model,
			C4ImportActorKind actorKind)
		{
			var quoted = ExtractQuotedStrings(remainder);
			var name = quoted.Count > 0 ? quoted[0] : varName;
			var description = quoted.Count > 1 ? quoted[1] : null;

			model.Actors.Add(new C4ImportActor
			{
				Alias = varName,
				Name = name,
				Description = description ?? string.Empty,
				ActorKind = actorKind
			});
		}

		/// <summary>
		/// Handles softwareSystem declarations.
		/// Inline brace (single-line): creates a Boundary and pushes a SoftwareSystem block frame.
		/// Alias-only declaration: creates an Actor; the Parse loop detects the pending '{' and converts it.
		/// </summary>
		private static void HandleSoftwareSystemDeclaration(
			string varName,
			string remainder,
			C4ImportModel model,
			Stack<BlockFrame> blockStack,
			string[] lines,
			int lineIndex,
			ref string pendingSoftwareSystemAlias)
		{
			var quoted = ExtractQuotedStrings(remainder);
			var name = quoted.Count > 0 ? quoted[0] : varName;

			// Only nest inside an enclosing softwareSystem block.
			var parentSsAlias = blockStack.Count > 0 && blockStack.Peek().State == ParserState.SoftwareSystem
				? blockStack.Peek().Alias
				: null;

			// Any '{' in the remainder counts, including one inside a quoted name.
			var isBlock = remainder.Contains('{');

			if (isBlock)
			{
				model.Boundaries.Add(new C4ImportBoundary
				{
					Alias = varName,
					Name = name,
					BoundaryType = C4BoundaryType.SystemBoundary,
					ParentAlias = parentSsAlias
				});

				blockStack.Push(new BlockFrame { State = ParserState.SoftwareSystem, Alias = varName });
			}
			else
			{
				// Alias-only: treat as Actor for now; Parse will convert to Boundary when it
				// sees a '{' on the next content line.
				model.Actors.Add(new C4ImportActor
				{
					Alias = varName,
					Name = name,
					ActorKind = C4ImportActorKind.ExternalSystem
				});
				// Parse reads this alias on the next content line. ProcessLine receives it by ref
				// so the caller's copy is updated.
				pendingSoftwareSystemAlias = varName;
			}
		}

		/// <summary>
		/// Converts the pending Actor entry for a softwareSystem to a C4ImportBoundary.
		/// Called when we see the opening '{' on the line after a bare software system declaration.
		/// </summary>
		private static void ConvertPendingActorToBoundary(C4ImportModel model, string alias, Stack<BlockFrame> blockStack)
		{
			// The top of the stack is the enclosing scope before we push the SoftwareSystem frame.
			var parentSsAlias = blockStack.Count > 0 && blockStack.Peek().State == ParserState.SoftwareSystem
				? blockStack.Peek().Alias
				: null;

			// Only the first Actor with this alias is converted, using an exact, case-sensitive
			// comparison. The frame is pushed even when no Actor is found, so the matching '}'
			// still pops the right frame.
			var actor = model.Actors.FirstOrDefault(a => a.Alias == alias);
			if (actor is not null)
			{
				model.Actors.Remove(actor);
				model.Boundaries.Add(new C4ImportBoundary
				{
					Alias = alias,
					Name = actor.Name,
					BoundaryType = C4BoundaryType.SystemBoundary,
					ParentAlias = parentSsAlias
				});
			}

			blockStack.Push(new BlockFrame { State = ParserState.SoftwareSystem, Alias = alias });
		}

		/// <summary>Handles container declarations, optionally nested inside a parent boundary.</summary>
		private static void HandleContainerDeclaration(
			string varName,
			string remainder,
			C4ImportModel model,
			string parentBoundaryAlias)
		{
			var quoted = ExtractQuotedStrings(remainder);
			var name = quoted.Count > 0 ? quoted[0] : varName;
			// Quoted strings are read by position: name, technology, description. A container with
			// only a description would store it as the technology.
			var technology = quoted.Count > 1 ? quoted[1] : null;
			var description = quoted.Count > 2 ? quoted[2] : null;

			model.Containers.Add(new C4ImportContainer
			{
				Alias = varName,
				Name = name,
				Technology = technology ?? string.Empty,
				Description = description ?? string.Empty,
				BoundaryAlias = parentBoundaryAlias
			});
		}

		/// <summary>
		/// Handles deploymentEnvironment declarations.
		/// Inline brace: pushes a DeploymentEnvironment block frame.
		/// Bare: no block opened, no alias tracking needed.
		/// </summary>
		private static void HandleDeploymentEnvironmentDeclaration(string alias, string remainder, C4ImportModel model, Stack<BlockFrame> blockStack)
		{
			var quoted = ExtractQuotedStrings(remainder);
			var name = quoted.Count > 0 ? quoted[0] : alias;

			// The parent is taken from an enclosing system, environment or node frame. At model
			// level the parent is null.
			var parentSsAlias = blockStack.Count > 0 &&
				(blockStack.Peek().State == ParserState.SoftwareSystem ||
				 blockStack.Peek().State == ParserState.DeploymentEnvironment ||
				 blockStack.Peek().State == ParserState.DeploymentNode)
				? blockStack.Peek().Alias
				: null;

			var boundary = new C4ImportBoundary
			{
				Alias = alias,
				Name = name,
				BoundaryType = C4BoundaryType.Deployment,
				ParentAlias = parentSsAlias
			};
			model.Boundaries.Add(boundary);

			// Without a '{' on this line the boundary is still recorded, but no frame is pushed.
			// Nested lines then stay in the outer scope.
			if (remainder.Contains('{'))
			{
				blockStack.Push(new BlockFrame { State = ParserState.DeploymentEnvironment, Alias = alias });
			}
		}

		/// <summary>
		/// Handles deploymentNode declarations.
		/// Inline brace: pushes a DeploymentNode block frame.
		/// Bare: no block opened, no alias tracking needed.
		/// </summary>
		private static void HandleDeploymentNodeDeclaration(string alias, string remainder, C4ImportModel model, Stack<BlockFrame> blockStack)
		{
			var quoted = ExtractQuotedStrings(remainder);
			var name = quoted.Count > 0 ? quoted[0] : alias;
			// The second quoted string of a node is its technology, and it is stored in
			// Description because the boundary has no technology field.
			var technology = quoted.Count > 1 ? quoted[1] : null;

			var parentSsAlias = blockStack.Count > 0 &&
				(blockStack.Peek().State == ParserState.SoftwareSystem ||
				 blockStack.Peek().State == ParserState.DeploymentEnvironment ||
				 blockStack.Peek().State == ParserState.DeploymentNode)
				? blockStack.Peek().Alias
				: null;

			var boundary = new C4ImportBoundary
			{
				Alias = alias,
				Name = name,
				Description = technology,
				BoundaryType = C4BoundaryType.DeploymentNode,
				ParentAlias = parentSsAlias
			};
			model.Boundaries.Add(boundary);

			if (remainder.Contains('{'))
			{
				blockStack.Push(new BlockFrame { State = ParserState.DeploymentNode, Alias = alias });
			}
		}

		/// <summary>
		/// Handles bare deploymentEnvironment, deploymentNode, containerInstance, and softwareSystemInstance
		/// lines that share similar handling.
		/// </summary>
		private static bool TryHandleDeploymentKeyword(
			string trimmed,
			C4ImportModel model,
			Stack<BlockFrame> blockStack,
			string parentBoundaryAlias)
		{
			// containerInstance / softwareSystemInstance: groups[2] is a reference to an existing element
			var instanceMatch = InstanceRefRegex.Match(trimmed);
			if (instanceMatch.Success)
			{
				var refAlias = instanceMatch.Groups[2].Value;
				// The referenced container is looked up case-insensitively and must already have
				// been declared above this line. For a softwareSystemInstance, or any reference
				// that is not a known container, nothing is added.
				var existingContainer = model.Containers.FirstOrDefault(c => c.Alias.Equals(refAlias, StringComparison.OrdinalIgnoreCase));
				if (existingContainer is not null)
				{
					var boundaryAlias = blockStack.Count > 0 && blockStack.Peek().State is ParserState.DeploymentEnvironment or ParserState.DeploymentNode
						? blockStack.Peek().Alias
						: parentBoundaryAlias;

					// Distinct alias keeps the instance apart from its definition.
					var instanceAlias = $"{refAlias}_instance_{model.Containers.Count + 1}";
					model.Containers.Add(new C4ImportContainer
					{
						Alias = instanceAlias,
						Name = existingContainer.Name,
						Technology = existingContainer.Technology,
						Description = existingContainer.Description,
						BoundaryAlias = boundaryAlias,
						C4ElementKind = C4ElementKind.ContainerInstance
					});
				}
				// True is returned even when nothing was added, so the line is consumed and never
				// re-read as an assignment.
				return true;
			}

			var deploymentMatch = DeploymentKeywordRegex.Match(trimmed);
			if (!deploymentMatch.Success)
				return false;

			var deploymentKeyword = deploymentMatch.Groups[1].Value;
			var remainder = deploymentMatch.Groups[2].Value.Trim();
			var quoted = ExtractQuotedStrings(remainder);
			var name = quoted.Count > 0 ? quoted[0] : deploymentKeyword;
			// Bare declarations have no variable name, so an alias is derived from the name. For
			// example, "Production Env" becomes "production_env", and without a quoted name the
			// keyword itself is used. Two elements with the same name get the same alias.
			var alias = InvalidAliasCharsRegex.Replace(name, "_").ToLowerInvariant();

			if (deploymentKeyword.Equals("deploymentEnvironment", StringComparison.OrdinalIgnoreCase))
			{
				HandleDeploymentEnvironmentDeclaration(alias, remainder, model, blockStack);
				return true;
			}

			if (deploymentKeyword.Equals("deploymentNode", StringComparison.OrdinalIgnoreCase))
			{
				HandleDeploymentNodeDeclaration(alias, remainder, model, blockStack);
				return true;
			}

			return true;
		}

		/// <summary>
		/// Handles content inside a DeploymentEnvironment or DeploymentNode block.
		/// Deployment-specific element declarations and relationships are routed here.
		/// </summary>
		private static void TryHandleDeploymentContent(string trimmed, C4ImportModel model, Stack<BlockFrame> blockStack)
		{
			if (TryHandleRelationship(trimmed, model))
				return;

			// Containers declared directly in a deployment block are parented to the environment
			// or node frame on top of the stack.
			var parentAlias = blockStack.Peek().Alias;

			if (TryHandleDeploymentKeyword(trimmed, model, blockStack, parentAlias))
				return;

			var assignmentMatch = AssignmentRegex.Match(trimmed);
			if (assignmentMatch.Success)
			{
				var varName = assignmentMatch.Groups[1].Value;
				var keyword = assignmentMatch.Groups[2].Value;
				var remainder = assignmentMatch.Groups[3].Value.Trim();

				if (keyword.Equals("deploymentNode", StringComparison.OrdinalIgnoreCase))
				{
					HandleDeploymentNodeDeclaration(varName, remainder, model, blockStack);
					return;
				}

				if (keyword.Equals("deploymentEnvironment", StringComparison.OrdinalIgnoreCase))
				{
					HandleDeploymentEnvironmentDeclaration(varName, remainder, model, blockStack);
					return;
				}

				if (keyword.Equals("container", StringComparison.OrdinalIgnoreCase))
				{
					HandleContainerDeclaration(varName, remainder, model, parentAlias);
					return;
				}

				// softwareSystem references inside deployment blocks — treated as external deployment references
				if (keyword.Equals("softwareSystem", StringComparison.OrdinalIgnoreCase)
					|| keyword.Equals("softwaresystem", StringComparison.OrdinalIgnoreCase))
				{
					var quoted = ExtractQuotedStrings(remainder);
					var name = quoted.Count > 0 ? quoted[0] : varName;
					model.Actors.Add(new C4ImportActor
					{
						Alias = varName,
						Name = name,
						ActorKind = C4ImportActorKind.ExternalSystem
					});
				}
			}
		}

		/// <summary>
		/// Parses a relationship line (<c>source -&gt; target [label]</c>). Returns true if matched.
		/// </summary>
		private static bool TryHandleRelationship(string trimmed, C4ImportModel model)
		{
			var relationMatch = RelationshipRegex.Match(trimmed);
			if (!relationMatch.Success)
				return false;

			var sourceAlias = relationMatch.Groups[1].Value;
			var targetAlias = relationMatch.Groups[2].Value;
			// Only the first quoted string becomes the label, so a technology given in quotes
			// after it is dropped. Aliases are stored as written and are not checked against
			// declared elements.
			var rest = relationMatch.Groups[3].Value.Trim();

			var labelMatches = ExtractQuotedStrings(rest);
			var label = labelMatches.Count > 0 ? labelMatches[0] : string.Empty;

			model.Relationships.Add(new C4ImportRelationship
			{
				SourceAlias = sourceAlias,
				TargetAlias = targetAlias,
				Label = label
			});

			return true;
		}

		/// <summary>
		/// Parses the views block to capture view types declared by the DSL (e.g. <c>systemLandscape KEY</c>, <c>container model KEY</c>).
		/// </summary>
		private static void TryHandleViewsContent(string trimmed, Stack<BlockFrame> blockStack, List<C4DiagramType> viewTypes)
		{
			var viewMatch = ViewDirectiveRegex.Match(trimmed);
			if (!viewMatch.Success)
			{
				// Other blocks in the views section, such as styles, are skipped the same way.
				if (trimmed.Contains('{'))
					blockStack.Push(new BlockFrame { State = ParserState.ViewDefinition });
				return;
			}

			var viewKeyword = viewMatch.Groups[1].Value;
			// Matching is case-insensitive, so every keyword the regex accepts maps to a type
			// here.
			var type = viewKeyword.ToLowerInvariant() switch
			{
				"systemcontext" => C4DiagramType.SystemContext,
				"systemlandscape" => C4DiagramType.SystemLandscape,
				"container" => C4DiagramType.Container,
				"component" => C4DiagramType.Component,
				"deployment" => C4DiagramType.Deployment,
				"dynamic" => C4DiagramType.DynamicStep,
				_ => (C4DiagramType?)null
			};

			if (type.HasValue)
				viewTypes.Add(type.Value);

			// A view with a body pushes a frame so its contents are skipped until the matching
			// '}'.
			if (trimmed.Contains('{'))
				blockStack.Push(new BlockFrame { State = ParserState.ViewDefinition });
		}

		/// <summary>
		/// Determines the most specific diagram type from declared views.
		/// Prefers Component > Deployment > DynamicStep > Container > SystemContext > SystemLandscape.
		/// </summary>
		private static C4DiagramType DetermineDiagramType(List<C4DiagramType> viewTypes)
		{
			if (viewTypes.Count == 0)
				return C4DiagramType.Container; // default

			// Priority: most specific view wins
			foreach (var preferred in new[] { C4DiagramType.Component, C4DiagramType.Deployment, C4DiagramType.DynamicStep, C4DiagramType.Container, C4DiagramType.SystemContext, C4DiagramType.SystemLandscape })
			{
				if (viewTypes.Contains(preferred))
					return preferred;
			}

			return C4DiagramType.Container;
		}

		/// <summary>
		/// Extracts all double-quoted string literals from the input, in order of appearance.
		/// Used to parse Structurizr DSL directive arguments (names, technologies, labels, descriptions).
		/// </summary>
		private static List<string> ExtractQuotedStrings(string input)
		{
			var results = new List<string>();
			foreach (Match match in QuotedStringRegex.Matches(input))
			{
				results.Add(match.Groups[1].Value);
			}
			return results;
		}

		// ---- Regex definitions ----

		private static readonly Regex QuotedStringRegex = new("\"([^\"]*)\"", RegexOptions.Compiled);
		private static readonly Regex InvalidAliasCharsRegex = new("[^a-zA-Z0-9_]", RegexOptions.Compiled);

		// Matches:  varName = keyword remainder
		private static readonly Regex AssignmentRegex = new(
			@"^\s*([a-zA-Z0-9_]+)\s*=\s*(\w+)\s*(.*)?$",
			RegexOptions.Compiled);

		// Matches:  source -> target "label"
		private static readonly Regex RelationshipRegex = new(
			@"^\s*([a-zA-Z0-9_]+)\s*->\s*([a-zA-Z0-9_]+)\s*(.*)?$",
			RegexOptions.Compiled);

		// Matches bare deployment declarations (no assignment):
		//   deploymentEnvironment "Production" {
		private static readonly Regex DeploymentKeywordRegex = new(
			@"^\s*(deploymentEnvironment|deploymentNode)\s+(.*)",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Matches:  containerInstance KEY  or  softwareSystemInstance KEY
		private static readonly Regex InstanceRefRegex = new(
			@"^\s*(containerInstance|softwareSystemInstance)\s+([a-zA-Z0-9_]+)",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		// Matches view declarations:
		//   systemLandscape KEY
		//   systemContext KEY *
		//   container model KEY
		//   component model KEY
		//   deployment model KEY
		//   dynamic model KEY
		private static readonly Regex ViewDirectiveRegex = new(
			@"^\s*(systemContext|systemLandscape|container|component|deployment|dynamic)\b",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static readonly Regex WorkspaceRegex = new(
			@"^\s*workspace\s*(.*)",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static readonly Regex NameDirectiveRegex = new(
			@"^\s*name\s+""([^""]*)""",
			RegexOptions.IgnoreCase | RegexOptions.Compiled);
	}
}
