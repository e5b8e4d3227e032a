/*
 * Advances a battle by one fixed tick. GameUpdateTick picks one of four paths: map editor or world
 * map, game-over animation, UI pause, or normal play. In normal play it moves the fixed-point game
 * clock, runs the start countdown, spawns the creeps and releases the minions that are due, and
 * updates every entity through MP_TickUpdate or SP_TickUpdate. It then calls CheckGameOver and
 * empties the m_removing* queues back into their object pools, so nothing is despawned while the
 * active lists are being walked. CheckGameOver decides the result once per match. ForceWin and
 * ForceQuit only set flags it reads, or send a surrender message.
 */
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using UnityEngine;
using System.Linq.Expressions;

public partial class BridafenGameBoard : CWindow
{
    /// <summary>
    /// Runs once per tick with the running tick total, which is passed on to the coroutine
    /// scheduler. The order is fixed: clock, countdowns, spawns, entity updates, game-over check,
    /// deferred removals, and last the message pump and coroutines. The pump therefore sees the CRC
    /// of the frame that was just built.
    /// </summary>
    private void GameUpdateTick(int totalElapsedTicks)
    {
        // Here only 2D particles advance, using Unity's frame Time.deltaTime instead of the fixed
        // tick delta. The clock, entities and game-over check are all skipped.
        if (m_boardMode == GameBoardMode.kMapEditor || m_gamePortion == GamePortion.kOnWorldMap)
        {
            ParticleSystem2DManager.s_particleSystem2DManager.UpdateTick(Time.deltaTime);
            return;
        }

        // Both flags are needed. If m_gameOver is set but tick mode is off, the tick falls through
        // to normal play, and CheckGameOver then returns at once.
        if (m_gameOverTickMode && m_gameOver)
        {
            // GameOverUpdateTick handles killing/clearing stuff
            GameOverUpdateTick(totalElapsedTicks);
            return;
        }

        // While the UI is paused, the game clock and every entity stay frozen. Only the message
        // pump and coroutines keep running.
        if (m_gameUiPause)
        {
            GameUiPauseTick(totalElapsedTicks);
            return;
        }

        // The clock is a sum of fixed-point tick deltas, not wall time. The creep and minion
        // schedules below are looked up against this value.
        m_gameClock += TickManager.deltaTimeFP;

        // coin clearing needs an additional frame to avoid corruptin gameplay
        if (m_nextFrameClearCoin)
        {
            // The flag is cleared before the coroutine starts, so each mouse release starts
            // CR_ClearCollecting exactly once.
            m_nextFrameClearCoin = false;
            StartCoroutine(CR_ClearCollecting());
        }

        if (Input.GetMouseButtonUp(0))
        {
            // A release only sets the flag. For example, a release on tick N sets it on N, and the
            // clearing coroutine starts on tick N+1 at the check above.
            m_nextFrameClearCoin = true;
        }

        // The start countdown only runs before creeps begin. Once the timer reaches
        // m_creepsCountDownLength, the outcome depends on how many heroes have been placed.
        if (!m_creepsStarted && m_creepsCountDownStarted)
        {
            if (m_creepsCountDownTimer < m_creepsCountDownLength)
            {
                m_creepsCountDownTimer += TickManager.deltaTimeFP;
            }
            else
            {
                // If neither side has a hero on the board, the timer goes back to zero and the
                // whole countdown repeats. This continues until someone places a hero.
                if (NumPlayerActiveHeroes == 0 && NumOpponentActiveHeroes == 0)
                {
                    if(inPvPTutorial)
                    {
                        TutorialManager.ShowTutorial((int)eTutorial.GamePlay_PlaceHeroes_03);
                    }

                    m_creepsCountDownTimer = FixedPoint.Zero;
                }
                else
                {
                    // m_waveStartSent makes sure WaveStartMessage goes out once. After that, this
                    // branch does nothing more on later ticks.
                    if (!m_waveStartSent)
                    {
                        if(inPvPTutorial)
                        {
                            // The PvP tutorial also requires the player to place min(hero limit,
                            // deck size) heroes. For example, with a limit of 3 and a deck of 2,
                            // two heroes are needed. With fewer, the tutorial step is shown again
                            // and the countdown restarts.
                            if(s_gameBoard.NumPlayerActiveHeroes < Mathf.Min(s_gameBoard.m_mpHeroLimit, s_gameBoard.m_heroDeck.Count))
                            {
                                TutorialManager.ShowTutorial((int)eTutorial.GamePlay_PlaceHeroes_03);
                                m_creepsCountDownTimer = FixedPoint.Zero;
                            }
                            else
                            {
                                WaveStartMessage.Send(0, FixedPoint.zero);
                                m_waveStartSent = true;
                                BridafenGameboardUi.Singleton().TurnOffEarlyRelease();
                            }
                        }
                        else
                        {
                            WaveStartMessage.Send(0, FixedPoint.zero);
                            m_waveStartSent = true;
                            BridafenGameboardUi.Singleton().TurnOffEarlyRelease();
                        }
                    }
                }
            }
        }

        // we do this seperate because of the pause

        if (m_gameCountDownEnabled)
        {
            // The match timer only runs after creeps start and is held during the between-wave
            // pause. It stops adding once it reaches m_gameCountDownLength, so it can overshoot by
            // less than one tick delta. CheckGameOver compares it against the length.
            if ((!m_gamePauseBetweenWaves || !m_gameCountDownPaused) && m_creepsStarted)
            {
                if (m_gameCountDownTimer < m_gameCountDownLength)
                {
                    m_gameCountDownTimer += TickManager.deltaTimeFP;
                }
            }
        }

        // The between-wave pause counts m_pauseTimer down and clamps it at zero. This block does
        // not end the pause; it only finishes the minion selection once.
        if (m_gamePauseBetweenWaves && m_gameCountDownPaused)
        {
            m_pauseTimer -= TickManager.deltaTimeFP;
            if (m_pauseTimer < 0)
            {
                m_pauseTimer = 0;

                // m_minionWavesReady limits this to once. The selection window is finalized, then
                // closed, then MinionWaveReadyMessage is sent and early release is turned off.
                if (!m_minionWavesReady)
                {
                    MinionWaveSelection mws = (MinionWaveSelection)CWindowManager.Singleton.GetWindow("MinionWaveSelection");
                    mws.BattleSelectionDone();

                    CWindowManager.Singleton.CloseWindow("MinionWaveSelection");
                    MinionWaveReadyMessage.Send();
                    m_minionWavesReady = true;

                    BridafenGameboardUi.Singleton().TurnOffEarlyRelease();
                }
            }
        }

        if (m_creepsStarted)
        {
            if (m_creepsEnabled)
            {
                // creeps//
                int purseWaveNum;
                // GetCreep is polled until it returns null, so several creeps can spawn in a
                // single tick. purseWaveNum is refreshed with each creep it returns.
                RalveZo.CreepPosition newSpawn = m_waves.GetCreep(m_gameClock, out purseWaveNum);

                while (newSpawn != null)
                {
                    // spawn whatever we should here
                    GameObject newCreepGO = m_creepManager.GetNextObject(BridafenGlobalVariables.s_globalVariables.m_creepPrefab.gameObject, true);
                    BridafenCreep newCreep = newCreepGO.GetComponent<BridafenCreep>();

                    // determine scaled health/ atk
                    FixedPoint scaleDmg = m_waves.DifficultyScale;
                    // Damage uses the base DifficultyScale, while health also gains
                    // DifficultyPerWave for each wave number. For example, with a scale of 1, a
                    // per-wave value of 0.1 and wave 3, health scales by 1.3 and damage by 1.
                    FixedPoint scaleHlth = scaleDmg + purseWaveNum * m_waves.DifficultyPerWave;

                    // spawn the creep
                    newCreep.Spawned(newSpawn, m_waves.GetCreepNum(), newSpawn.m_creepDef, scaleDmg, scaleHlth);

                    // add to active list
                    m_activeCreeps.Add(newCreep);

                    // This is set after Spawned has run, so it is the value left in place for the
                    // new creep.
                    newCreep.m_alwaysShowHealth = false;

                    newSpawn = m_waves.GetCreep(m_gameClock, out purseWaveNum);
                }
            }

            // Minion time updates every tick once creeps have started. The opponent is
            // null-checked because it can be absent.
            BridafenGlobalVariables.s_globalVariables.Player.UpdateMinionTime();
            if (BridafenGlobalVariables.s_globalVariables.Opponent != null) BridafenGlobalVariables.s_globalVariables.Opponent.UpdateMinionTime();

            if (m_minionWavesEnabled)
            {
                // the wave manager itself takes into account the game clock
                // this wont increment the game clock because of the pause
                if (!m_gamePauseBetweenWaves || !m_gameCountDownPaused)
                {
                    // Due minions are not spawned here. Each one is announced with
                    // MinionReleasedMessage and counted in m_gamePendingMinions, and the wave-end
                    // check below waits for that count to be zero.
                    int pursePendingWave;
                    MinionPosition minion = m_minionWaves.GetMinion(m_gameClock, out pursePendingWave);
                    while (minion != null)
                    {
                        MinionReleasedMessage.Send(minion.m_minion.m_ID, true);
                        m_gamePendingMinions++;
                        minion = m_minionWaves.GetMinion(m_gameClock, out pursePendingWave);
                    }

                    if (m_creepsEnabled)
                    {
                        // When the creep schedule is waiting for its next wave, it is paused
                        // without being reset. That stops creep spawns until it resumes.
                        if (m_waves.WaitingForNextWave(m_gameClock))
                        {
                            m_waves.PauseWithoutReset();
                        }
                    }

                    // only do this if we have creepwaves and m_gamePauseBetweenWaves is enabled (from config xml)
                    // wait for the creeps to all go down, then for teh minions to be loaded, then end the wave
                    if (m_gamePauseBetweenWaves && (!m_creepsEnabled || (m_waves.IsPaused && m_activeCreeps.Count == 0)))
                    {
                        if (!m_minionWavesEnded)
                        {
                            // A wave ends only with no pending minions, no minion waves left, and
                            // no minion in the active list. m_minionWavesEnded makes sure
                            // MinionWaveEndedMessage is sent once.
                            if (m_gamePendingMinions == 0 && !m_minionWaves.WavesAvailable())
                            {
                                // FindIndex returns -1 when no active creep is a BridafenMinion.
                                int minionCountIndex = m_activeCreeps.FindIndex(delegate(BridafenCreep dc)
                                {
                                    return dc is BridafenMinion;
                                });

                                if (minionCountIndex == -1)
                                {
                                    MinionWaveEndedMessage.Send();
                                    m_minionWavesEnded = true;
                                }
                            }
                        }
                    }
                }
            }
        }

        // The multiplayer update also builds the per-frame CRC. The single-player update skips
        // that work.
        if (m_levelMode == eLevelMode.kMultiplayer)
        {
            MP_TickUpdate();
        }
        else
        {
            SP_TickUpdate();
        }

        // check our game over conditions
        CheckGameOver();

        // ticks for non-networked stuff
        ParticleSystem2DManager.s_particleSystem2DManager.UpdateTick(TickManager.deltaTime);

        // Creep removal takes two stages. This tick despawns and pools everything in
        // m_removingCreeps, then moves m_removingCreepsNextFrame into it. A creep queued for the
        // next frame on tick N is therefore despawned on tick N+1. Both queues wait while creeps
        // have not started.
        if (m_creepsStarted)
        {
            // KillCreepsNextFrame
			for (int i = 0; i < m_removingCreeps.Count; i++)
			{
				BridafenCreep playerCreepObject = m_removingCreeps[i];
				playerCreepObject.Despawn();
				m_activeCreeps.Remove(playerCreepObject);
				// Minions live in m_activeCreeps but come from a separate pool. They go back to
				// m_minionManager, and all other creeps go back to m_creepManager.
				if (playerCreepObject is BridafenMinion)
				{
					m_minionManager.ReleaseObject(playerCreepObject.m_gopo);
				}
				else
				{
					m_creepManager.ReleaseObject(playerCreepObject.m_gopo);
				}

			} // for
			m_removingCreeps.Clear();

		    for (int i = 0; i < m_removingCreepsNextFrame.Count; i++)
		    {
		        BridafenCreep playerCreepObject = m_removingCreepsNextFrame[i];
                m_removingCreeps.Add(playerCreepObject);
		    } // for
		    m_removingCreepsNextFrame.Clear();
        }
        // Melee
        {
            // Each removed melee hero is dropped from the id dictionary, despawned, and removed
            // from the melee list, the shared hero list, and its side's list (chosen by
            // m_isLocal). Only then is it returned to its pool.
            for (int i = 0; i < m_removingMelees.Count; i++)
            {
                BridafenMelee playerObject = m_removingMelees[i];
                if (m_activeObjectIdDict.ContainsKey(playerObject.m_ID))
                {
                    m_activeObjectIdDict.Remove(playerObject.m_ID);
                }
                playerObject.Despawn();

                m_activeMelees.Remove(playerObject);
                m_activeHeroes.Remove(playerObject);
                if (playerObject.m_isLocal)
                {
                    m_activePlayerHeroes.Remove(playerObject);
                }
                else
                {
                    m_activeOpponentHeroes.Remove(playerObject);
                }

                m_meleeManager.ReleaseObject(playerObject.m_gopo);

            } // for
            m_removingMelees.Clear();
        }

        // Ranged
        {
            // Same steps as the melee removal, but using the ranged list and the m_rangedManager
            // pool.
            for (int i = 0; i < m_removingRanged.Count; i++)
            {
                BridafenRanged playerObject = m_removingRanged[i];
                if (m_activeObjectIdDict.ContainsKey(playerObject.m_ID))
                {
                    m_activeObjectIdDict.Remove(playerObject.m_ID);
                }
                playerObject.Despawn();

                m_activeRanged.Remove(playerObject);
                m_activeHeroes.Remove(playerObject);
                if (playerObject.m_isLocal)
                {
                    m_activePlayerHeroes.Remove(playerObject);
                }
                else
                {
                    m_activeOpponentHeroes.Remove(playerObject);
                }

                m_rangedManager.ReleaseObject(playerObject.m_gopo);

            } // for
            m_removingRanged.Clear();
        }

        // projectiles
        for (int i = 0; i < m_removingProjectiles.Count; i++)
        {
			// Projectiles are pooled through their GameObjectPoolObject component, fetched with
			// GetComponent.
			m_activeProjectiles.Remove(m_removingProjectiles[i]);
            m_projectileManager.ReleaseObject(m_removingProjectiles[i].GetComponent<GameObjectPoolObject>());
        }
        m_removingProjectiles.Clear();

		// coins
        for ( int i = 0; i < m_removingCoins.Count; i++ )
        {
            // Coins follow the same pattern, using the m_coinManager pool.
            m_activeCoins.Remove(m_removingCoins[i]);
            m_coinManager.ReleaseObject(m_removingCoins[i].GetComponent<GameObjectPoolObject>());
        }
        m_removingCoins.Clear();

        //status
        for (int i = 0; i < m_removingStatus.Count; i++)
        {
            // Status objects are returned with FreeObject instead of ReleaseObject, directly
            // without a component lookup.
            m_activeStatus.Remove(m_removingStatus[i]);
            m_statusManager.FreeObject(m_removingStatus[i]);
        }
        m_removingStatus.Clear();

        // First do message pump, before calling the next tick
        if(MessagePump.s_messagePump != null)
        {
            // The pump is handed m_crcTest.FrameCrc, which is read after this tick's EndFrame has
            // run.
            MessagePump.s_messagePump.TickUpdate(m_crcTest.FrameCrc);
        }
        
        // update coroutines
        CoroutineScheduler.Singleton.UpdateAllCoroutines(totalElapsedTicks, TickManager.TimeInSecondsFixed.ToFloat());
    }

    /// <summary>
    /// Starts a CRC frame for the current tick, then updates entities in a fixed order. Melee and
    /// ranged towers, creeps and projectiles are added to the CRC as they update. Creep paths,
    /// special powers, coins and map event handlers are updated but not added.
    /// </summary>
    private void MP_TickUpdate()
    {
        m_crcTest.NewFrame(TickManager.TimeInTicks);
        // Holds the frame number and creep count. It is logged at the end only when DBG_CRC is on
        // and the string is longer than 30 characters.
        CRC_string = "Frame " + m_crcTest.TickCount + " Creep Cnt " + m_activeCreeps.Count;

        // Holding three touches raises a counter each tick, and any other touch count resets it.
        // For example, the counter reads 0 through 5 on the first six ticks, so DBG_CRC turns on
        // at the seventh consecutive tick.
        if (Input.touchCount == 3)
        {
            // hard set after three fingers are held for more than 5 frames
            if (DBG_CRC_FC > 5) DBG_CRC = true;
            DBG_CRC_FC ++;
        }
        else
        {
            DBG_CRC_FC = 0;
        }

        // Four touches turn on CRC logging at once. Nothing here turns it off again.
        if (Input.touchCount == 4) DBG_CRC = true;

        // Melee
        for (int i = 0; i < m_activeMelees.Count; i++)
        {
            // Normal play passes false. The game-over tick passes true for the same call.
            m_activeMelees[i].TickUpdate(false);
            m_crcTest.AddTower(m_activeMelees[i]);
        }

        // Ranged
        for (int i = 0; i < m_activeRanged.Count; i++)
        {
            m_activeRanged[i].TickUpdate(false);
            m_crcTest.AddTower(m_activeRanged[i]);
        }

        //creeps//
        if (m_creepsStarted)
        {
            // Creeps are updated and added to the CRC only after they have started.
            for (int i = 0; i < m_activeCreeps.Count; i++)
            {
                m_activeCreeps[i].TickUpdate(false);
                m_crcTest.AddCreep(m_activeCreeps[i]);
            }
        }

        // Creep paths tick every frame, whether or not creeps have started.
        for (int i = 0; i < m_mapData.m_creepPaths.Count; i++)
        {
            m_mapData.m_creepPaths[i].TickUpdate();
        }

        for (int i = 0; i < m_specialPowers.Count; i ++)
        {
            m_specialPowers[i].UpdateTick();
        }

        for (int i = 0; i < m_activeProjectiles.Count; i++)
        {
            m_activeProjectiles[i].UpdateTick();
            m_crcTest.AddProjectile(m_activeProjectiles[i]);
        }

        for (int i = 0; i < m_activeCoins.Count; i++)
        {
            m_activeCoins[i].UpdateTick();
        }

        for (int i = 0; i < m_mapEventHandlers.Count; i++)
        {
            m_mapEventHandlers[i].UpdateTick();
        }

        if (DBG_CRC && CRC_string.Length > 30) Debug.Log(CRC_string);
        // Closes the frame whose CRC is read later in the same tick by the message pump.
        m_crcTest.EndFrame();
    }

    /// <summary>
    /// Same update order as MP_TickUpdate, without CRC accumulation or the touch debug toggle.
    /// m_crcTest.EndFrame is still called at the end.
    /// </summary>
    private void SP_TickUpdate()
        {
            // Melee
            for (int i = 0; i < m_activeMelees.Count; i++)
            {
                m_activeMelees[i].TickUpdate(false);
            }

            // Ranged
            for (int i = 0; i < m_activeRanged.Count; i++)
            {
                m_activeRanged[i].TickUpdate(false);
            }

            if (m_creepsStarted)
            {
                //creeps//
                for (int i = 0; i < m_activeCreeps.Count; i++)
                {
                    m_activeCreeps[i].TickUpdate(false);
                }
            }

            for (int i = 0; i < m_mapData.m_creepPaths.Count; i++ )
            {
                m_mapData.m_creepPaths[i].TickUpdate();
            }

            for (int i = 0; i < m_specialPowers.Count; i ++)
            {
                m_specialPowers[i].UpdateTick();
            }

            for (int i = 0; i < m_activeProjectiles.Count; i++)
            {
                m_activeProjectiles[i].UpdateTick();
            }

            for (int i = 0; i < m_activeCoins.Count; i++)
            {
                m_activeCoins[i].UpdateTick();
            }

            for (int i = 0; i < m_mapEventHandlers.Count; i++)
            {
                m_mapEventHandlers[i].UpdateTick();
            }
            m_crcTest.EndFrame();
        }

    /// <summary>
    /// Runs for m_gameOverTickLength after a game over in tick mode. The game clock stays frozen.
    /// Only heroes keep updating, with TickUpdate(true), while the removal queues are still
    /// emptied. After the timer runs out, the final dialogs, winner display and cleanup run.
    /// </summary>
    private void GameOverUpdateTick(int totalElapsedTicks, bool crcSync = false)
    {
        // Only this timer advances. m_gameClock and the match timer stay frozen while the
        // game-over tick runs.
        m_gameOverTickTimer += TickManager.deltaTimeFP;
        if (m_gameOverTickTimer < m_gameOverTickLength)
        {
            if (crcSync)
            {
                // A CRC frame is only built when crcSync is true.
                m_crcTest.NewFrame(TickManager.TimeInTicks);
            }

			/* Melee */
			for (int i = 0; i < m_activeMelees.Count; i++)
			{
				m_activeMelees[i].TickUpdate(true);
				if (crcSync)
				{
					m_crcTest.AddTower(m_activeMelees[i]);
				}
			}

			/* Ranged */
			for (int i = 0; i < m_activeRanged.Count; i++)
			{
				m_activeRanged[i].TickUpdate(true);
				if (crcSync)
				{
					m_crcTest.AddTower(m_activeRanged[i]);
				}
			}

			if (crcSync)
			{
				m_crcTest.EndFrame();
			}

			// Particles keep animating during the game-over period.
			ParticleSystem2DManager.s_particleSystem2DManager.UpdateTick(TickManager.deltaTime);

			// Same two-stage creep removal as in GameUpdateTick, so creeps queued just before game
			// over are still despawned.
			if (m_creepsStarted)
			{
				// KillCreepsNextFrame
				for (int i = 0; i < m_removingCreeps.Count; i++)
				{
					BridafenCreep playerCreepObject = m_removingCreeps[i];
					playerCreepObject.Despawn();
					m_activeCreeps.Remove(playerCreepObject);
					if (playerCreepObject is BridafenMinion)
					{
						m_minionManager.ReleaseObject(playerCreepObject.m_gopo);
					}
					else
					{
						m_creepManager.ReleaseObject(playerCreepObject.m_gopo);
					}

				} // for
				m_removingCreeps.Clear();

			    for (int i = 0; i < m_removingCreepsNextFrame.Count; i++)
			    {
			        BridafenCreep playerCreepObject = m_removingCreepsNextFrame[i];
                    m_removingCreeps.Add(playerCreepObject);
			    } // for
			    m_removingCreepsNextFrame.Clear();
			}

            // Melee
            for (int i = 0; i < m_removingMelees.Count; i++)
            {
                BridafenMelee playerObject = m_removingMelees[i];
                if (m_activeObjectIdDict.ContainsKey(playerObject.m_ID))
                {
                    m_activeObjectIdDict.Remove(playerObject.m_ID);
                }
                playerObject.Despawn();

                m_activeMelees.Remove(playerObject);
                m_activeHeroes.Remove(playerObject);
                if (playerObject.m_isLocal)
                {
                    m_activePlayerHeroes.Remove(playerObject);
                }
                else
                {
                    m_activeOpponentHeroes.Remove(playerObject);
                }

                m_meleeManager.ReleaseObject(playerObject.m_gopo);

            } // for
            m_removingMelees.Clear();

			// Ranged
            for (int i = 0; i < m_removingRanged.Count; i++)
            {
                BridafenRanged playerObject = m_removingRanged[i];
                if (m_activeObjectIdDict.ContainsKey(playerObject.m_ID))
                {
                    m_activeObjectIdDict.Remove(playerObject.m_ID);
                }
                playerObject.Despawn();

                m_activeRanged.Remove(playerObject);
                m_activeHeroes.Remove(playerObject);
                if (playerObject.m_isLocal)
                {
                    m_activePlayerHeroes.Remove(playerObject);
                }
                else
                {
                    m_activeOpponentHeroes.Remove(playerObject);
                }

                m_rangedManager.ReleaseObject(playerObject.m_gopo);

            } // for
            m_removingRanged.Clear();

			//projectiles
            for (int i = 0; i < m_removingProjectiles.Count; i++)
            {
                m_activeProjectiles.Remove(m_removingProjectiles[i]);
                m_projectileManager.ReleaseObject(m_removingProjectiles[i].GetComponent<GameObjectPoolObject>());
            }
            m_removingProjectiles.Clear();

            for (int i = 0; i < m_removingCoins.Count; i++)
            {
                m_activeCoins.Remove(m_removingCoins[i]);
                m_coinManager.ReleaseObject(m_removingCoins[i].GetComponent<GameObjectPoolObject>());
            }
            m_removingCoins.Clear();

			//status
            for (int i = 0; i < m_removingStatus.Count; i++)
            {
                m_activeStatus.Remove(m_removingStatus[i]);
                m_statusManager.FreeObject(m_removingStatus[i]);
            }
            m_removingStatus.Clear();

            // First do message pump, before calling the next tick
            MessagePump.s_messagePump.TickUpdate(m_crcTest.FrameCrc);
            
            // update coroutines
            CoroutineScheduler.Singleton.UpdateAllCoroutines(totalElapsedTicks, TickManager.TimeInSecondsFixed.ToFloat());
        }
        else
        {
            // end game tick to allow animations to finish
            if (m_levelMode == eLevelMode.kMultiplayer && !m_questDeathRecover)
            {
                // The first matching case chooses the dialog. First: the player placed no heroes.
                // Second: the opponent placed none. Third: all the player's heroes are dead, which
                // is a loss. Fourth: all the opponent's heroes are dead, which is a win. For
                // example, 3 placed and 3 dead gives the loss dialog.
                if (NumPlayerActiveHeroes == 0 && BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count == 0)
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.placeHeroes"),
                        IdolLanguage.Get("pvp.popup.placeHeroFail"), "OK", null);
                }
                else
                    if (NumOpponentActiveHeroes == 0 && BridafenGlobalVariables.s_globalVariables.Opponent != null &&
                        BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Count == 0)
                    {
                        CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.placeHeroes"),
                            IdolLanguage.Get("pvp.popup.placeHeroOpponentFail"), "OK", null);
                    }
                    else
                        if (NumPlayerActiveHeroes == BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count)
                        {
                            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.lose"),
                                IdolLanguage.Get("pvp.popup.heroLose"), "OK");
                        }
                        else
                            if (BridafenGlobalVariables.s_globalVariables.Opponent != null &&
                                NumOpponentActiveHeroes == BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Count)
                            {
                                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.win"),
                                    IdolLanguage.Get("pvp.popup.heroWin"), "OK");
                            }
            }

            {
                // The winner shown here is the one CheckGameOver stored when it deferred the
                // display in tick mode.
                BridafenGameboardUi.Singleton().ShowWinner(m_gameOverTickModeLocalWinner);
            }

            // DOWNLOAD
            // since we did not finish downloading during the battle, then we must do so now.
            List<RalveZo.DownloadTrigger> dts = m_waves.GetChildrenOfType<RalveZo.DownloadTrigger>();
            // Every download trigger under the wave data gets its flag set. The same step runs in
            // CheckGameOver when the game ends there.
            foreach (RalveZo.DownloadTrigger dt in dts)
            {
                dt.m_downloadFlag.SetBool(true);
            }

            // since we are gameover, we want to start the checkversions again in order to download anything. YES THIS IS A HACK
            if (dts.Count > 0)
            {
                StartCoroutine(CBundleManifester.Singleton.CheckVersions());
            }

            // The as-cast gives null when the window is not open, and then nothing is closed.
            MinionWaveSelection mws = CWindowManager.s_windowManager.GetWindow("MinionWaveSelection") as MinionWaveSelection;
            if (mws != null)
            {
                mws.CloseWindow();
            }

            // In the PvP tutorial, the match ends by disconnecting from Photon.
            if(inPvPTutorial)
            {
                PhotonNetwork.Disconnect();
            }
        } // NOT m_gameOverTickLength
    }

    /// <summary>
    /// Keeps network messages and coroutines running while the clock and entities stay frozen. No
    /// frame is built here, so the pump gets whatever CRC m_crcTest currently holds.
    /// </summary>
    private void GameUiPauseTick(int totalElapsedTicks)
    {
        // First do message pump, before calling the next tick
        MessagePump.s_messagePump.TickUpdate(m_crcTest.FrameCrc);

        // update coroutines
        CoroutineScheduler.Singleton.UpdateAllCoroutines(totalElapsedTicks, TickManager.TimeInSecondsFixed.ToFloat());
    }

    /// <summary>
    /// Sets flags for CheckGameOver. m_forceGameOver enters its waves-done branch without waiting
    /// for creeps, and m_questDeathRecover skips the hero-death checks. Checks placed before that
    /// branch still take priority, so a local player at zero health still loses. In multiplayer
    /// attack/defend, a local player at index 1 is shown a loss.
    /// </summary>
    public void ForceWin()
    {
        m_forceGameOver = true;
        m_creepsEnabled = true;
        m_questDeathRecover = true;
        m_limitNumHeroesMode = false;

        if(BridafenGlobalVariables.s_globalVariables.m_inTutorial)
        {
            TutorialManager.Singleton().m_userWonLastBattle = true;
        }
    }

	/// <summary>
	/// Outside multiplayer, this sets the same flags plus m_forceQuit, so CheckGameOver shows the
	/// withdraw screen, and it tags a "Level Lost" analytics event. In multiplayer it only tags the
	/// end with m_players[0]'s health and sends PlayerSurrenderMessage. The result then has to come
	/// through another CheckGameOver branch.
	/// </summary>
	public void ForceQuit()
	{
        if (m_levelMode != eLevelMode.kMultiplayer)
        {
            m_forceGameOver = true;
            m_forceQuit = true;
            m_creepsEnabled = true;
            m_questDeathRecover = true;
            m_limitNumHeroesMode = false;

            if(BridafenGlobalVariables.s_globalVariables.m_inTutorial)
            {
                TutorialManager.Singleton().m_userWonLastBattle = false;
            }

            // send results to idolytics
            LevelRewards rewards = BridafenGameBoard.s_gameBoard.m_waves.m_levelReward;
            if(BridafenGlobalVariables.s_globalVariables.m_inLiveEvent)
            {
                BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("EventData", "Level Lost", BridafenState.Singleton.m_currentEventInfo.ID + "_" + rewards.ID);
            }
            else
            {
                BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("CampData", "Level Lost", rewards.m_mapID + "_" + rewards.m_campID + "_" + rewards.m_levelID);
            }
        }
        else
        {
            BridafenGlobalVariables.s_globalVariables.m_idolytics.tagEventWithAttributes("PvP_Match_End", "Quit", s_gameBoard.m_players[0].m_health.ToString());
            PlayerSurrenderMessage.Send();
        }
	}

    /// <summary>
    /// CheckGameOver reads this flag only in multiplayer, and only when neither side's health is at
    /// or below zero. It resets the flag when it acts on it.
    /// </summary>
    public bool DisconnectFlagged
    {
        set
        {
            m_disconnectFlag = value;
        }
        get
        {
            return m_disconnectFlag;
        }
    }

    /// <summary>
    /// Chooses which disconnect dialog CheckGameOver shows. It is reset when the surrender path
    /// consumes it.
    /// </summary>
    public bool DisconnectSurrender
    {
        set
        {
            m_disconnectSurrender = value;
        }
        get
        {
            return m_disconnectSurrender;
        }
    }

    /// <summary>
    /// Returns at once after the first decision. The branches are tried in a fixed priority order:
    /// local health at or below zero, opponent health at or below zero, disconnect, waves done or
    /// forced, match timer expired, and finally hero deaths. Every decision then shares the cleanup
    /// at the end.
    /// </summary>
    public void CheckGameOver()
    {
        if (m_gameOver) return;

        // Marks that tick mode deferred the result display to GameOverUpdateTick. It also leaves
        // the tutorial disconnect to that method.
        bool gameOverMultiPlayer = false;
        // GetPlayerIndex(true) gives the local player's slot in m_players. Outside multiplayer,
        // only this health check applies.
        if (m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true)].m_health <= 0)
        {
            m_gameOver = true;
            BridafenGameboardUi.Singleton().ShowWinner(false);

            if (m_levelMode == eLevelMode.kMultiplayer)
            {
                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.lose"), IdolLanguage.Get("pvp.popup.heartLose"), "OK");
            }
        }
        else if (m_levelMode == eLevelMode.kMultiplayer && m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false)].m_health <= 0)
        {
            m_gameOver = true;
            BridafenGameboardUi.Singleton().ShowWinner(true);

            CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.win"), IdolLanguage.Get("pvp.popup.heartWin"), "OK");
        }
        else if (m_levelMode == eLevelMode.kMultiplayer && m_disconnectFlag)
        {
            // we might have gotten the win signal earlier
            // wait till nextGameOver to determine first
            m_disconnectFlag = false;

            m_gameOver = true;
            Debug.Log("Disconnnected - GO " + m_forceGameOver + " Surr " + m_disconnectSurrender);

			// If neither a forced game over nor a surrender flag is set, the opponent dropped, and
			// the local player is shown as winner. Otherwise the local player is shown a loss with
			// the disconnect dialog.
			if (!(m_forceGameOver || m_disconnectSurrender))
			{
				// Disconnect due to TCP failure
				BridafenGameboardUi.Singleton().ShowWinner(true);
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.opponent"), IdolLanguage.Get("pvp.popup.disconnectedOpponent"), "OK", null);
			}
			else
			{
				// Disconnect due to surrender
				m_disconnectSurrender = false;
				BridafenGameboardUi.Singleton().ShowWinner(false, 1);
				CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.disconnect"),IdolLanguage.Get("pvp.popup.disconnected"), "OK", null);
			}

        }
        else if (m_creepsEnabled && m_waves.WavesDone() || m_forceGameOver)
        {
            // check if everyone is dead
            bool creepsLeft = false;
            // The scan stops at the first creep whose KeepGameRunning returns true. A forced game
            // over ignores any creeps that remain.
            for (int i = 0; i < m_activeCreeps.Count; i++)
            {
                BridafenCreep creep = m_activeCreeps[i];
                if (creep.KeepGameRunning())
                {
                    // found a creep that keeps the game running, stop
                    creepsLeft = true;
                    break;
                }
            }

            if (!creepsLeft || m_forceGameOver)
            {
                // no creeps left -- do we still have players?
                if (!m_forceQuit)
                {
                    // In multiplayer attack/defend, the player at index 0 wins when the creeps run
                    // out. A local player at index 1 is shown a loss.
                    if (m_levelMode == eLevelMode.kMultiplayer && m_levelType == eLevelType.kAttDef)
                    {
                        bool isPlayerOneScreen;
                        isPlayerOneScreen = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true) == 0;
                        if (isPlayerOneScreen)
                        {
                            m_gameOver = true;
                            BridafenGameboardUi.Singleton().ShowWinner(true);
                        }
                        else
                        {
                            m_gameOver = true;
                            BridafenGameboardUi.Singleton().ShowWinner(false);
                        }
                    }
                    else
                    {
                        m_gameOver = true;
                        BridafenGameboardUi.Singleton().ShowWinner(true);
                    }
                }
                else
                {
                    m_gameOver = true;
                    DebugConsole.Log("Surrender processed in check gameover");
                    if (m_levelMode != eLevelMode.kMultiplayer)
                        BridafenGameboardUi.Singleton().ShowWithdraw();
                    else
                    {
                        DebugConsole.Log("Multiplayer surrender or disconnect");
                        BridafenGameboardUi.Singleton().ShowWinner(false, 1);
                    }
                }
            }
        }
        else if (m_gameCountDownEnabled && m_gameCountDownTimer >= m_gameCountDownLength)
        {
            // When the timer runs out in attack/defend, the same index-0 rule applies.
            if (m_levelMode == eLevelMode.kMultiplayer && m_levelType == eLevelType.kAttDef)
            {
                bool isPlayerOneScreen;
                isPlayerOneScreen = BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true) == 0;
                if (isPlayerOneScreen)
                {
                    m_gameOver = true;
                    BridafenGameboardUi.Singleton().ShowWinner(true);
                }
                else
                {
                    m_gameOver = true;
                    BridafenGameboardUi.Singleton().ShowWinner(false);
                }
            }
            else//attdefAI
            {
                // Outside multiplayer none of the tie-breaks run, so localIsWinner stays false and
                // the time-over loss is shown.
                bool localIsWinner = false;
                bool winnerDetermined = false;
                if (m_levelMode == eLevelMode.kMultiplayer)
                {
                    // The first tie-break is heart health: higher wins. For example, 5 against 3
                    // means the local player wins.
                    if (m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true)].m_health != m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false)].m_health)
                    {
                        if (m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true)].m_health > m_players[BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false)].m_health)
                        {
                            localIsWinner = true;
                        }
                        else
                        {
                            localIsWinner = false;
                        }
                        winnerDetermined = true;
                    }

                    // The second tie-break is the number of living heroes, which is placed minus
                    // dead: more wins. This step is skipped under m_questDeathRecover, which
                    // leaves equal health as a loss.
                    if(!winnerDetermined && !m_questDeathRecover)
                    {
                        int NumAlivePlayerActiveHeroes = NumPlayerActiveHeroes - BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count;
                        int NumAliveOpponentActiveHeroes = NumOpponentActiveHeroes - BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Count;

                        if (NumAlivePlayerActiveHeroes != NumAliveOpponentActiveHeroes)
                        {
                            if (NumAlivePlayerActiveHeroes > NumAliveOpponentActiveHeroes)
                            {
                                localIsWinner = true;
                            }
                            else
                            {
                                localIsWinner = false;
                            }
                            winnerDetermined = true;
                        }

                        if (!winnerDetermined)
                        {
                            // The third tie-break is the share of base health that living heroes
                            // still have, with dead or dying heroes skipped. For example, 150 of
                            // 200 is 0.75 and beats 90 of 150, which is 0.6.
                            Fixed32 PlayerHPTotal = Fixed32.Zero;
                            Fixed32 OpponentHPTotal = Fixed32.Zero;
                            Fixed32 OverallPlayerMaxHPTotal = Fixed32.Zero;
                            Fixed32 OverallOpponentMaxHPTotal = Fixed32.Zero;
                            Fixed32 PlayerHPPercent = Fixed32.Zero;
                            Fixed32 OpponentHPPercent = Fixed32.Zero;

                            //HP and DefHP Condition
                            foreach (BridafenHero h in m_activePlayerHeroes)
                            {
                                if (h.IsDeadOrDying())
                                    continue;
                                PlayerHPTotal += h.m_health;
                                OverallPlayerMaxHPTotal += h.m_baseHealth;
                            }
                            foreach (BridafenHero h in m_activeOpponentHeroes)
                            {
                                if (h.IsDeadOrDying())
                                    continue;
                                OpponentHPTotal += h.m_health;
                                OverallOpponentMaxHPTotal += h.m_baseHealth;
                            }

                            PlayerHPPercent = PlayerHPTotal / OverallPlayerMaxHPTotal;
                            OpponentHPPercent = OpponentHPTotal / OverallOpponentMaxHPTotal;

                            if (PlayerHPPercent != OpponentHPPercent)
                            {
                                if (PlayerHPPercent > OpponentHPPercent)
                                {
                                    localIsWinner = true;
                                }
                                else
                                {
                                    localIsWinner = false;
                                }
                                winnerDetermined = true;
                            }

                            // The fourth tie-break is the number of heroes placed: fewer wins. For
                            // example, 2 against 3 means the local player wins.
                            if (!winnerDetermined && NumPlayerActiveHeroes != NumOpponentActiveHeroes)
                            {
                                if (NumPlayerActiveHeroes < NumOpponentActiveHeroes)
                                {
                                    localIsWinner = true;
                                }
                                else
                                {
                                    localIsWinner = false;
                                }
                                winnerDetermined = true;
                            }
                        }

                        // The last tie-break is the player index: the lower index wins, so slot 0
                        // wins full ties.
                        if (!winnerDetermined)
                        {
                            if (BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(true) < BridafenGlobalVariables.s_globalVariables.GetPlayerIndex(false))
                            {
                                localIsWinner = true;
                            }
                            else
                            {
                                localIsWinner = false;
                            }
                            winnerDetermined = true;
                        }
                    }
                }

                m_gameOver = true;
                if (localIsWinner)
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.win"),
                        IdolLanguage.Get("pvp.popup.timeOverWin"), "OK");
                }
                else
                {
                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.lose"),
                        IdolLanguage.Get("pvp.popup.timeOverLose"), "OK");
                }
                BridafenGameboardUi.Singleton().ShowWinner(localIsWinner);
            }
        }
        else
        {
            // check all the heroes
            if (!m_questDeathRecover)
            {
                // Hero-death checks apply only in multiplayer after creeps have started.
                if (m_levelMode == eLevelMode.kMultiplayer && s_gameBoard.m_creepsStarted)
                {
                    // In attack/defend, only the heroes of the player at index 0 decide the
                    // result. Index 0 loses when they are all dead, and index 1 wins at that same
                    // point.
                    if (m_levelType == eLevelType.kAttDef)
                    {
                        if (BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 0)
                        {
                            if (NumPlayerActiveHeroes == BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count)
                            {
                                m_gameOver = true;
                                BridafenGameboardUi.Singleton().ShowWinner(false);

                                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.lose"), IdolLanguage.Get("pvp.popup.heroLose"), "OK");
                            }
                        }
                        if (BridafenGlobalVariables.s_globalVariables.m_localPlayerIndex == 1)
                        {
                            if (NumOpponentActiveHeroes == BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Count)
                            {
                                m_gameOver = true;
                                BridafenGameboardUi.Singleton().ShowWinner(true);

                                CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.win"), IdolLanguage.Get("pvp.popup.heroWin"), "OK");
                            }
                        }
                    }
                    else
                    {
                        // "All dead" means the placed count equals the dead count, which includes
                        // having placed none. The local side is checked first, so if both sides
                        // are wiped out, the local player loses.
                        if (NumPlayerActiveHeroes == BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count)
                        {
                            m_gameOver = true;

                            if (!m_gameOverTickMode)
                            {
                                // Equal counts with zero dead means no heroes were ever placed, so
                                // the place-heroes dialog is shown instead of the loss dialog.
                                if(BridafenGlobalVariables.s_globalVariables.Player.m_deadHeroes.Count == 0)
                                {
                                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.placeHeroes"), IdolLanguage.Get("pvp.popup.placeHeroFail"), "OK", null);
                                }
                                else
                                {
                                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.lose"), IdolLanguage.Get("pvp.popup.heroLose"), "OK");
                                }

                                BridafenGameboardUi.Singleton().ShowWinner(false);
                            }
                            else
                            {
                                // In tick mode the dialog and winner display wait until the
                                // game-over tick runs out. The result is stored here for
                                // GameOverUpdateTick.
                                m_gameOverTickModeLocalWinner = false;
                                gameOverMultiPlayer = true;
                            }
                        }
                        else if (NumOpponentActiveHeroes == BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Count)
                        {
                            m_gameOver = true;

                            if (!m_gameOverTickMode)
                            {
                                if(BridafenGlobalVariables.s_globalVariables.Opponent.m_deadHeroes.Count == 0)
                                {
                                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.placeHeroes"), IdolLanguage.Get("pvp.popup.placeHeroOpponentFail"), "OK", null);
                                }
                                else
                                {
                                    CUIManager.Singleton.EnableDialog(IdolLanguage.Get("pvp.popup.title.win"), IdolLanguage.Get("pvp.popup.heroWin"), "OK");
                                }

                                BridafenGameboardUi.Singleton().ShowWinner(true);
                            }
                            else
                            {
                                m_gameOverTickModeLocalWinner = true;
                                gameOverMultiPlayer = true;
                            }
                        } // else if
                    } // pvp
                }
            } // !m_questDeathRecover
        } // else
        
        // This cleanup runs on the call that set m_gameOver. Later calls return at the top, so
        // from here it runs once per match.
        if (m_gameOver)
        {
            // DOWNLOAD in case we finish early
            // since we did not finish downloading during the battle, then we must do so now.
            List<RalveZo.DownloadTrigger> dts = m_waves.GetChildrenOfType<RalveZo.DownloadTrigger>();
            foreach (RalveZo.DownloadTrigger dt in dts)
            {
                dt.m_downloadFlag.SetBool(true);
            }

            // since we are gameover, we want to start the checkversions again in order to download anything. YES THIS IS A HACK
            if (dts.Count > 0)
            {
                StartCoroutine(CBundleManifester.Singleton.CheckVersions());
            }

            MinionWaveSelection mws = CWindowManager.s_windowManager.GetWindow("MinionWaveSelection") as MinionWaveSelection;
            if (mws != null)
            {
                mws.CloseWindow();
            }

            // When tick mode deferred the result, the tutorial disconnect is left to
            // GameOverUpdateTick.
            if (!gameOverMultiPlayer && inPvPTutorial)
            {
                PhotonNetwork.Disconnect();
            }
        }
    }
}
