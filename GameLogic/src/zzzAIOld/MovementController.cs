using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic.Math;
using GameLogic;
using GameLogic.Utility;
using GameLogic.ServerCommands;

namespace GameLogic.zzzAIOld {
	/// <summary>
	/// Turns the blackboard's planned path for each AI player into one input command per tick. A
	/// path is stored in reverse, so the next step is always the last list element.
	/// </summary>
	class MovementController {
		Pathfinder pathfinder;
		Blackboard blackboard;

		public MovementController(Blackboard blackboard, Pathfinder pathfinder) {
			this.blackboard = blackboard;
			this.pathfinder = pathfinder;
		}

		public void TickAIPlayer(Game game, float dT, Entity entity) {
			InputCommand inputCommand;
			State state = blackboard.CurrentState(entity); // Blackboard state machine.

			// Override AI if commanded to jump.
			if (blackboard.forcedEntityJumps[entity.inputID]) {
				// A forced jump holds action plus the facing direction and then drops the path, so
				// planning restarts once the override ends.
				inputCommand = CreateInputCommand(game, dT, entity.inputID);
				inputCommand.action = true;
				if (entity.facingRight)
					inputCommand.right = true ;
				else
					inputCommand.left = true;
				ProcessInputCommand(game, inputCommand);
				blackboard.ClearPath(entity.inputID);
				return;
			}

			// If in special case state, override AI.
			if ((state == State.RideSnail || state == State.BlockSnail) && blackboard.CurrentSnailState(entity) != SnailState.Path) {
				HandleSnailOverride(game, dT, entity);
				return;
			}

			// AI Navigation code below.

			PathfinderNode currentDestination = blackboard.currentDestinations[entity.inputID];


			if (currentDestination == null) {
				// An empty destination pops the next step off the end of the path.
				currentDestination = UpdateCurrentDestination(entity);

				// Check that new destination doesn't pass the target node position between nodes.
				if (blackboard.paths[entity.inputID].Count >= 1) {
					PathfinderNode nextDestination = NextAIDestination(entity); 
					// If the entity sits between the popped node and the one after it on the x
					// axis, it has already passed the popped node, so that node is skipped.
					// Example: node x=5, entity x=3, next x=1.
					if ((currentDestination.pos.x > entity.pos.x && entity.pos.x > nextDestination.pos.x) || (currentDestination.pos.x < entity.pos.x && entity.pos.x < nextDestination.pos.x)) {
						currentDestination = UpdateCurrentDestination(entity);
					}
				}
			}

			// The goal entity is looked up before the switch; the berry and snail cases read it
			// without a null check.
			Entity entityTarget = game.gameState.GetEntityByEntityID(blackboard.currentGoalEntity[entity.inputID]);
			switch (blackboard.currentState[entity.inputID]) {
				case State.FetchBerryFromStack:
					// A rotation of exactly zero makes the fetch case fall through to path
					// following instead of grabbing.
					if (entityTarget.rotationInRadians == 0)
						break;
					GameLogic.Math.Vector2 dP = entityTarget.pos - entity.pos;
					// Squared distance, so the pickup engages within about 3.16 units (sqrt 10).
					if (dP.squareMagnitude <= 10) {
						inputCommand = CreateInputCommand(game, dT, entity.inputID);
						if (entity.isGrounded && entityTarget.pos.y >= entity.pos.y) {
							GameLogic.Math.Vector2 intersection = GameLogic.Math.Vector2.zero;
							// The mirrored quadratic is used when facing left, so the trace
							// follows the arc the jump would actually take.
							SimulationUtility.Quadratic quad = entity.facingRight ? RunnerBrain.jumpQuadratic : RunnerBrain.jumpQuadraticTranslated;
							if (SimulationUtility.Trace(entity.colliderCenter, entity.dim, entityTarget.colliderCenter, entityTarget.dim, quad, ref intersection, blackboard.simulationMemory)) {
								inputCommand.action = true;
							}
						}
						if (entityTarget.pos.x >= entity.pos.x)
							inputCommand.right = true;
						else
							inputCommand.left = true;
						ProcessInputCommand(game, inputCommand);
						return;
					}
					break;
				case State.DeliverBerry:
					GameLogic.Math.Vector2 dP1 = entityTarget.pos - entity.pos;
					// Delivery engages within about 3.87 units (sqrt 15) and only while the target
					// is above the entity.
					if (dP1.squareMagnitude <= 15 && dP1.y > 0) {
						inputCommand = CreateInputCommand(game, dT, entity.inputID);
						if (entity.isGrounded) {
							GameLogic.Math.Vector2 hiveP = entityTarget.pos - entity.pos;
							// Within 0.75 units horizontally, the entity jumps only if the target
							// is at least 0.9 units higher; otherwise it keeps walking toward it.
							if (System.Math.Abs(entityTarget.pos.x - entity.pos.x) < 0.75) {
								if (hiveP.y >= 0.9)
									inputCommand.action = true;
								else if (entityTarget.pos.x >= entity.pos.x)
									inputCommand.right = true;
								else
									inputCommand.left = true;
							}
							else {
								if (entityTarget.pos.x >= entity.pos.x)
									inputCommand.right = true;
								else
									inputCommand.left = true;
							}
						}
						else if (entity.dP.y > 0 ) {
							if (entityTarget.pos.y > entity.pos.y)
								inputCommand.action = true;
						}
						ProcessInputCommand(game, inputCommand);
						return;
					}
					break;

				case State.RideSnail:
					break;

				case State.BlockSnail:
					break;

				default:
						// Other states go straight to path following below.
					break;
			}



			// Decide on type of action based on tile types.
			PathfinderNode nextDestination1 = NextAIDestination(entity);
			PathfinderNode prevDestination = PreviousAIDestination(currentDestination);

			// No destination? End here.
			if (currentDestination == null || currentDestination.graphNode == null) {
				// AI GOTO is a final destination.
				inputCommand = CreateInputCommand(game, dT, entity.inputID);
				ProcessInputCommand(game, inputCommand);
				return;
			}

			// Check possibility of advancing to next destination early.
			switch (currentDestination.type) {
				case GraphNode.Type.Ground:
					currentDestination = CheckGroundNodeAdvance(entity, currentDestination);
					break;
				case GraphNode.Type.Jump:
					currentDestination = CheckJumpNodeAdvance(entity, currentDestination, nextDestination1, prevDestination);
					break;
				case GraphNode.Type.Drop:
					currentDestination = CheckDropNodeAdvance(entity, currentDestination);
					break;
				case GraphNode.Type.Warp:
					currentDestination = CheckWarpNodeAdvance(entity, currentDestination, nextDestination1);
					break;
			}

			// If we didn't replace our step, process the step.
			if (currentDestination != null) {
				// Neighbours are fetched again because the advance checks may have changed the
				// path.
				nextDestination1 = NextAIDestination(entity);
				prevDestination = PreviousAIDestination(currentDestination);

				switch (currentDestination.graphNode.type) {
					case GraphNode.Type.Ground:
						inputCommand = ProcessGroundNode(entity, currentDestination, prevDestination, nextDestination1, game, dT);
						break;
					case GraphNode.Type.Jump:
						inputCommand = ProcessJumpNode(entity, currentDestination, prevDestination, nextDestination1, game, dT);
						break;
					case GraphNode.Type.Drop:
						inputCommand = ProcessDropNode(entity, currentDestination, prevDestination, nextDestination1, game, dT);
						break;
					case GraphNode.Type.Warp:
						inputCommand = ProcessWarpNode(entity, currentDestination, prevDestination, nextDestination1, game, dT);
						break;
					default:
						// No processing of a null step.
						inputCommand = CreateInputCommand(game, dT, entity.inputID);
						break;
				}

				ProcessInputCommand(game, inputCommand);
			}
		}

		// Special case Blackboard state machine switch.
		private void HandleSnailOverride(Game game, float dT, Entity entity) {
			InputCommand inputCommand = CreateInputCommand(game, dT, entity.inputID);

			switch(blackboard.CurrentSnailState(entity)) {
				case SnailState.LeftGateCorrectSide:
				case SnailState.RightGateIncorrectSide:
					inputCommand.left = true;
					break;

				case SnailState.LeftGateIncorrectSide:
				case SnailState.RightGateCorrectSide:
					inputCommand.right = true;
					break;
				default:
					break;
			}
			ProcessInputCommand(game, inputCommand);
		}

		/// <summary>
		/// Server and client ticks are both set to the server actor's current tick, so the command
		/// is applied as if it were local input.
		/// </summary>
		private InputCommand CreateInputCommand(Game game, float dT, int inputID) { 
			InputCommand cmd = new InputCommand();
			cmd.deltaTime = dT;
			cmd.clientSimTick = game.GetServerActor().simTick;
			cmd.serverSimTick = cmd.clientSimTick;
			cmd.inputID = inputID;
			return cmd;
		}

		private void ProcessInputCommand(Game game, InputCommand inputCommand) {
			// The server actor's processing tick must match the command's tick before the game
			// processes the command.
			game.GetServerActor().processingSimTick = inputCommand.clientSimTick;

			ClientInputFrame clientInputFrame = new ClientInputFrame();
			clientInputFrame.currentInputCommand = inputCommand;
			clientInputFrame.simulateChildren = true;
			game.ProcessInputCommand(clientInputFrame, game.GetServerActor());
		}

		// Iterate to the next AI destination in the path.
		private PathfinderNode UpdateCurrentDestination(Entity entity) {
			List<PathfinderNode> path = blackboard.paths[entity.inputID];
			if (path != null && path.Count > 0) {
				blackboard.currentDestinations[entity.inputID] = path[path.Count - 1];
				path.RemoveAt(path.Count - 1);
			}
			else {
				blackboard.paths[entity.inputID].Clear();
				blackboard.currentDestinations[entity.inputID] = null;
			}

			return blackboard.currentDestinations[entity.inputID];
		}

		// Gets an AI Destination if it exists.
		private PathfinderNode NextAIDestination(Entity entity) {
			List<PathfinderNode> path = blackboard.paths[entity.inputID];
			if (path != null && path.Count > 0) {
				return path[path.Count - 1];
			}
			else {
				return null;
			}
		}

		private PathfinderNode PreviousAIDestination(PathfinderNode currentDestination) {
			PathfinderNode prevDestination = null;
			if (currentDestination != null && currentDestination.cameFrom != null)
				prevDestination = currentDestination.cameFrom;
			return prevDestination;
		}

		// Check if we're close enough on Ground Node. Update destination to next if so.
		private PathfinderNode CheckGroundNodeAdvance(Entity entity, PathfinderNode currentDestination) {

			// Get the next destination, could be null (Disable AI after input command reaches this node).
			PathfinderNode nextDestination = NextAIDestination(entity);

			// Get previous ground node (cameFrom is used to store this info).
			PathfinderNode prevDestination = currentDestination.cameFrom;

			// If entity is below the altitude of destination ground node, re-pathfind to this node.
			if (entity.pos.y < currentDestination.pos.y) {
				return RegeneratePathForGoal(entity);
			}

			// Check if entity needs to jump to this node to reach it. Ignore jump type connections.
			if (prevDestination != null && nextDestination != null && prevDestination.graphNode.IsJumpNode == false) {
				// If entity is passing this node, set next destination.
				if (entity.isGrounded && entity.pos.y >= currentDestination.pos.y) {

					// Check if entity moving towards ground node, but expired the threshhold.
					// Check if entity moving away from ground node, but expired the threshhold.
					if ((nextDestination.pos.x >= (currentDestination.pos.x) && entity.pos.x > currentDestination.pos.x)
						|| (nextDestination.pos.x <= (currentDestination.pos.x) && entity.pos.x < currentDestination.pos.x)) {
						return UpdateCurrentDestination(entity);
					}
				}
			}
			else if (entity.pos.y > currentDestination.pos.y) { // Check if jump node is below this node, and entity is above the node and if went past the node--update destination.
				// After a jump, the facing direction decides whether the node counts as passed.
				if ((entity.facingRight && entity.pos.x > currentDestination.pos.x) || (!entity.facingRight && entity.pos.x < currentDestination.pos.x)) {
					return UpdateCurrentDestination(entity);
				}
			}
			return currentDestination;
		}

		/// <summary>
		/// Assumes nextDestination is non-null: its height is read unconditionally while grounded.
		/// </summary>
		private PathfinderNode CheckJumpNodeAdvance(Entity entity, PathfinderNode currentDestination, PathfinderNode nextDestination, PathfinderNode prevDestination) {
			// If the destination ground node is close to the player's altitude.
			if (entity.isGrounded) {

				// If entity is already near the ground node altitude, move to next destination.
				float altitudeDifference = System.Math.Abs(nextDestination.pos.y - entity.pos.y);
				// Zero difference is excluded, so standing at exactly the same height does not
				// count as arrival.
				if (altitudeDifference < 1.0f && altitudeDifference > 0.0f) {
					return UpdateCurrentDestination(entity);
				}

				// Do an early jump check: if destination is within jump reach, keep it.
				if (altitudeDifference <= RunnerBrain.jumpQuadratic.maxY) {
					return currentDestination;
				}


				// If so, try to find another route that's closer to our current altitude.
				GraphNode newDestination = null;
				foreach (int index in currentDestination.graphNode.fromConnections) {
					GraphNode graphNode = pathfinder.groundNodes[index];

					// Check if the ground node is below entity, and a significant distance away.
					if (graphNode.pos.y < entity.pos.y && System.Math.Abs(entity.pos.x - graphNode.pos.x) >= 0.5f) {

						// Choose a node that's closest to where we're going.
						if (newDestination == null) {
							newDestination = graphNode;
						}
						else {
							if (nextDestination.pos.x > currentDestination.pos.x) {
								if (graphNode.pos.x > newDestination.pos.x) {
									newDestination = graphNode;
								}
							}
							else {
								if (graphNode.pos.x < newDestination.pos.x) {
									newDestination = graphNode;
								}
							}
						}
					}
				}

				if (newDestination != null) {
					return ReplaceNode(entity, currentDestination, newDestination);
				}
				// Can't find shorter jump away, so get ground node to the left.
				else if (currentDestination.graphNode.fromConnections.Count == 1) {
					// With a single incoming connection, that node's first ground connection is
					// used. Both indices are assumed to exist.
					GraphNode testDrop = pathfinder.groundNodes[currentDestination.graphNode.fromConnections[0]];
					newDestination = pathfinder.groundNodes[testDrop.groundConnections[0]];
					return ReplaceNode(entity, currentDestination, newDestination);
				}
				else {
					return RegeneratePathForGoal(entity);
				}
			}
			return currentDestination;
		}

		// Check if we're close enough to the drop node. Update destination to next if so.
		private PathfinderNode CheckDropNodeAdvance(Entity entity, PathfinderNode currentDestination) {
			// If entity is below the drop node.
			if (entity.pos.y < currentDestination.pos.y) {
				return UpdateCurrentDestination(entity);
			}
			return currentDestination;
		}

		// Check if we're close enough to the warp node. Update destination to next if so.
		private PathfinderNode CheckWarpNodeAdvance(Entity entity, PathfinderNode currentDestination, PathfinderNode nextDestination) {
			// Warp steps come in pairs. If neither this node nor the next is a warp, the path is
			// inconsistent, so it is re-planned and null returned to skip this tick's step input.
			if (!currentDestination.IsWarpNode && !nextDestination.IsWarpNode) {
				RegeneratePathForGoal(entity);
				return null;
			}

			GameLogic.Math.Vector2 currentEntityDistance = currentDestination.pos - entity.pos;
			GameLogic.Math.Vector2 previousEntityDistance = nextDestination.pos - entity.pos;

			// Once the entity is at least as close to the far warp node as to the near one, the
			// screen-wrap has happened. Both warp nodes are popped, and the step after them must
			// be a non-warp node.
			if (previousEntityDistance.squareMagnitude <= currentEntityDistance.squareMagnitude) {
				PathfinderNode newDestination = UpdateCurrentDestination(entity);
				// Safety check. If new destination is not a warp node, REGEN!
				if (!newDestination.IsWarpNode) {
					RegeneratePathForGoal(entity);
					return null;
				}

				newDestination = UpdateCurrentDestination(entity);
				if (newDestination.IsWarpNode) {
					RegeneratePathForGoal(entity);
					return null;
				}
				return newDestination;
			}
			return currentDestination;
		}

		private InputCommand ProcessGroundNode(Entity entity, PathfinderNode currentDestination, PathfinderNode prevDestination, PathfinderNode nextDestination, Game game, float dT) {
			InputCommand inputCommand = CreateInputCommand(game, dT, entity.inputID);

			// Despite the name, this is the full Euclidean distance, not only the x distance.
			float distX = (entity.pos - currentDestination.pos).magnitude;

			// Between two jump nodes and within 1 unit, the entity already steers toward the next
			// landing.
			if (nextDestination != null && nextDestination.graphNode.IsJumpNode
				&& prevDestination != null && prevDestination.graphNode.IsJumpNode &&
				distX <= 1.0f) {
				if (nextDestination.pos.x > entity.pos.x)
					inputCommand.right = true;
				else
					inputCommand.left = true;
			}
			else {
				if (currentDestination.pos.x > entity.pos.x)
					inputCommand.right = true;
				else
					inputCommand.left = true;
			}

			return inputCommand;
		}
		private InputCommand ProcessJumpNode(Entity entity, PathfinderNode currentDestination, PathfinderNode prevDestination, PathfinderNode nextDestination, Game game, float dT) {
			// The reason this function is complicated is to accurately jump off walls in the way.
			// If we determine that jump routes are too inaccurate, maybe do it without physics sim.
			InputCommand inputCommand = CreateInputCommand(game, dT, entity.inputID);

			// Assumes nextDestination is non-null, even though the airborne branch below tests it
			// for null.
			float distX = System.Math.Abs(nextDestination.pos.x - entity.pos.x);

			// Need to adjust y horizontal distance towards the gap.
			if (entity.didJump && entity.dP.y >= 0) {
				// While rising after a jump, action is held to extend the jump while the entity is
				// still low or far from the landing.
				if (entity.pos.y <= nextDestination.pos.y + 1f || distX >= 1.0f) {
					inputCommand.action = true;
				}
			}
			else if (entity.isGrounded) {


				// Check if we're not going to make the jump. Jump sooner.
				// Check we cant make it, or we're not aiming in the correct direction to make the jump.
				GameLogic.Math.Vector2 jumpToNode = nextDestination.pos - entity.pos;
				// Adds a 0.5-unit margin to the arc height reachable over this horizontal gap.
				float canJumpHeight = RunnerBrain.jumpQuadratic.CalcY(System.Math.Abs(jumpToNode.x)) + 0.5f;

				// No more spamming jump before the area we want to jump to.
				bool impatienceFaster = (entity.dP.x > 0 && entity.pos.x < nextDestination.pos.x)
					|| (entity.dP.x < 0 && entity.pos.x > nextDestination.pos.x);
				// Check if entity can't make this jump if it doesn't jump. 
				//	Check impatience regardless because its faster.
				if (canJumpHeight >= jumpToNode.y
					&& System.Math.Abs(entity.dP.x) >= 3.0f
					&& impatienceFaster)
				{
					inputCommand.action = true;
				}
				// Entity is crawling, give it an extra nudge!
				else if (System.Math.Abs(entity.dP.x) >= 3.0f && impatienceFaster) {
					if ((nextDestination.pos - entity.pos).squareMagnitude < 5.0f) { // Tweak this number for speed.
						inputCommand.action = true;
					}
				}
			}

			if (entity.isGrounded) {
				if (nextDestination.pos.x > entity.pos.x)
					inputCommand.right = true;
				else
					inputCommand.left = true;
			}
			else {
				if (nextDestination == null || nextDestination.pos.x > currentDestination.pos.x)
					inputCommand.right = true;
				else if(nextDestination == null || nextDestination.pos.x < currentDestination.pos.x)
					inputCommand.left = true;
			}

			return inputCommand;
		}

		private InputCommand ProcessDropNode(Entity entity, PathfinderNode currentDestination, PathfinderNode prevDestination, PathfinderNode nextDestination, Game game, float dT) {
			InputCommand inputCommand = CreateInputCommand(game, dT, entity.inputID);

			// Move in the pathfinder. Move off platform if needed on drop node.
			if (nextDestination != null && nextDestination.pos.x > entity.pos.x)
				inputCommand.right = true;
			else
				inputCommand.left = true;

			return inputCommand;
		}

		private InputCommand ProcessWarpNode(Entity entity, PathfinderNode currentDestination, PathfinderNode prevDestination, PathfinderNode nextDestination, Game game, float dT) {
			InputCommand inputCommand = CreateInputCommand(game, dT, entity.inputID);
			if (currentDestination.pos.x > entity.pos.x)
				inputCommand.right = true;
			else
				inputCommand.left = true;
			return inputCommand;
		}

		/// <summary>
		/// Re-plans from the current position to the original goal, which is path[0] because paths
		/// are stored reversed. With an empty list, the current destination is the goal.
		/// </summary>
		private PathfinderNode RegeneratePathForGoal(Entity entity) {
			PathfinderNode currentDestination = null;
			List<PathfinderNode> path = blackboard.paths[entity.inputID];
			if (path != null) {
				PathfinderNode root = path.Count > 0 ? path[0] : blackboard.currentDestinations[entity.inputID];
				pathfinder.Find(entity.pos, root.graphNode, blackboard.paths[entity.inputID]);
				currentDestination = UpdateCurrentDestination(entity);
			}
			return currentDestination;
		}

		/// <summary>
		/// Puts a detour node ahead of the current step: the current step is pushed back onto the
		/// path and now records the detour as its cameFrom.
		/// </summary>
		private PathfinderNode ReplaceNode(Entity entity, PathfinderNode currentDestination, GraphNode newDestination) {
			List<PathfinderNode> path = blackboard.paths[entity.inputID];
			PathfinderNode inserted = new PathfinderNode(newDestination, currentDestination.endNode);
			currentDestination.cameFrom = inserted;
			path.Add(currentDestination);

			// Point head of path to the inserted node.
			blackboard.currentDestinations[entity.inputID] = inserted;
			return inserted;
		}
	}
}
