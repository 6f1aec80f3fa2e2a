/*
 * Handles the panel's user actions and feeds its live displays. Clicks arrive through one routed
 * handler that reads the control's Tag and DataContext, then applies or restores a single
 * adjustment, restores everything, closes an app, changes a startup entry, or opens a tool,
 * internal page or shell target. `LinhaAjuste` rows read their adjustment's state and expose the
 * flags and texts the list binds to. `executando` blocks overlapping changes, and the monitor
 * timer runs only while a monitoring page is visible. `ExecucaoOtimizacao` runs a list of named
 * steps that share its fields, counts the failures, and `Finalizar` then re-enables the controls
 * and reports the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace SelviTec {
	
	internal sealed partial class Painel {
		
		/// <summary>
		/// Updates the timer interval and the memory line from one reading. `recursosLimitados` is
		/// recomputed only when the total RAM is known, so a reading without it keeps the previous
		/// decision.
		/// </summary>
		private void ExibirUsoMemoria(Leitura leitura) {
			if (leitura.RamTotal != null) {
				this.recursosLimitados = HardwarePc.RecursosLimitados(Environment.ProcessorCount, leitura.RamTotal);
			}
			// Limited machines are sampled every 6 seconds instead of every 2, reducing the
			// monitor's own load.
			TimeSpan intervalo = TimeSpan.FromSeconds(this.recursosLimitados ? 6 : 2);
			if (this.timer.Interval != intervalo) {
				this.timer.Interval = intervalo;
			}
			// `Ram` is used as a percentage of `RamTotal`. For example, Ram 50 and RamTotal 16
			// give "8,0 de 16,0 GiB em uso (50%)", with separators taken from `Painel.Cultura`. If
			// either value is missing, a fixed unavailable text is shown instead.
			this.Obter<TextBlock>("MemoriaUso").Text = ((leitura.Ram == null || leitura.RamTotal == null) ? "Uso de memória indisponível" : string.Format(Painel.Cultura, "{0:N1} de {1:N1} GiB em uso ({2})", new object[]
			{
				leitura.Ram.Value * leitura.RamTotal.Value / 100.0,
				leitura.RamTotal.Value,
				Painel.Percentual(leitura.Ram)
			}));
		}
		
		/// <summary>
		/// Keeps the timer running only while the window is loaded, not closed, not minimized, and
		/// showing one of the four pages that display live data. Calling this while the timer
		/// already runs changes nothing.
		/// </summary>
		private void ControlarMonitor() {
			if (!this.Janela.IsLoaded || this.fechada || this.Janela.WindowState == WindowState.Minimized || (this.paginaAtual != "Inicio" && this.paginaAtual != "Desempenho" && this.paginaAtual != "Memoria" && this.paginaAtual != "HardwareMonitor")) {
				this.timer.Stop();
				return;
			}
			if (!this.timer.IsEnabled) {
				// Refreshes immediately on start so the page doesn't stay stale until the first
				// tick.
				this.timer.Start();
				this.AtualizarMonitor();
			}
		}
		
		/// <summary>
		/// A single handler serves every row, because it uses `OriginalSource` to find the actual
		/// control. Each command expects a `DataContext` of the matching type, because the casts
		/// below are unchecked. Tags that match no command are ignored.
		/// </summary>
		private void ExecutarAcao(object sender, RoutedEventArgs args) {
			RadioButton radioButton = args.OriginalSource as RadioButton;
			Painel.LinhaAjuste linhaAjuste = ((radioButton != null) ? (radioButton.DataContext as Painel.LinhaAjuste) : null);
			// Option radio buttons only record the chosen direction. The `Escolha` setter drops
			// any tag other than "Ativar" or "Desativar".
			if (linhaAjuste != null && radioButton.Tag is string) {
				linhaAjuste.Escolha = (string)radioButton.Tag;
				return;
			}
			Button button = args.OriginalSource as Button;
			if (button == null) {
				return;
			}
			string comando = button.Tag as string;
			if (comando != null) {
				// "Aplicar" applies, "Restaurar" falls through to the restore call at the end, and
				// every other tag is routed inside this branch.
				if (comando != "Aplicar") {
					if (comando != "Restaurar") {
						if (comando == "Ferramenta") {
							this.AbrirConfiguracao(((Painel.Atalho)button.DataContext).Destino);
							return;
						}
						if (comando == "FecharAplicativo") {
							this.PedirFechamento((AplicativoAberto)button.DataContext);
							return;
						}
						if (comando != "DesativarInicializacao" && comando != "RestaurarInicializacao") {
							return;
						}
						this.AlterarInicializacao((EntradaInicializacao)button.DataContext, comando == "RestaurarInicializacao");
						return;
					}
				} else {
					this.Alterar((Painel.LinhaAjuste)button.DataContext, false);
					return;
				}
				this.Alterar((Painel.LinhaAjuste)button.DataContext, true);
			}
		}
		
		/// <summary>
		/// Applies or restores one row. It refuses while another operation is marked as running.
		/// </summary>
		private void Alterar(Painel.LinhaAjuste item, bool restaurar) {
			if (this.executando) {
				this.MostrarMensagem("Aguarde a operação atual terminar.");
				return;
			}
			string mensagem;
			try {
				bool mudou;
				// `BloqueioUsuario` covers only the change itself, and its disposal runs even when
				// the change throws.
				using (new BloqueioUsuario()) {
					mudou = (restaurar ? item.Ajuste.Restaurar() : item.AplicarEscolha());
				}
				if (restaurar) {
					mensagem = (mudou ? "Preferência anterior restaurada." : "Não há uma cópia para restaurar.");
				} else {
					mensagem = (mudou ? "Ajuste aplicado. Você pode restaurar a preferência anterior." : "A configuração já corresponde ao ajuste.");
				}
			} catch (Exception ex) {
				// A failure becomes the user-facing message, so the refresh and logging below
				// still run.
				mensagem = ex.Message;
			}
			// The rows are reread even after a failure, so they show whatever state the system
			// actually ended in.
			this.AtualizarAjustes();
			this.MostrarMensagem(item.Titulo + " · " + mensagem);
			this.Registrar(item.Titulo + " · " + mensagem);
		}
		
		/// <summary>
		/// Restores every saved preference after a confirmation whose default answer is No. Each
		/// source is restored in its own try block, so one failure doesn't stop the rest. Only
		/// calls that return true add to the count.
		/// </summary>
		private void RestaurarTudo() {
			if (this.executando) {
				this.MostrarMensagem("Aguarde a operação atual terminar.");
				return;
			}
			if (MessageBox.Show(this.Janela, "Restaurar todas as preferências com cópia salva pelo Hyper?", "Hyper · Restaurar ajustes", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) != MessageBoxResult.Yes) {
				return;
			}
			int restauradas = 0;
			List<string> falhas = new List<string>();
			try {
				using (new BloqueioUsuario()) {
					try {
						if (this.EditorEnergia().Restaurar(this.Registrar)) {
							restauradas++;
						}
					} catch (Exception ex) {
						falhas.Add("Energia personalizada · " + ex.Message);
					}
					try {
						if (new PlanoAltoDesempenho(this.consultaEnergia, new CopiaPlanoRegistro()).Restaurar()) {
							restauradas++;
						}
					} catch (Exception ex) {
						falhas.Add("Energia de versões anteriores · " + ex.Message);
					}
					try {
						if (this.EditorEntrada().Restaurar(this.Registrar)) {
							restauradas++;
						}
					} catch (Exception ex) {
						falhas.Add("Mouse e teclado · " + ex.Message);
					}
					// A new `OtimizadorGpu` is created for each game in the GPU registry. All GPU
					// failures share the "GPU" label.
					foreach (string jogo in this.registroGpu.Jogos()) {
						try {
							if (new OtimizadorGpu(this.registroGpu).Restaurar(jogo)) {
								restauradas++;
							}
						} catch (Exception ex) {
							falhas.Add("GPU · " + ex.Message);
						}
					}

					foreach (Painel.LinhaAjuste linhaAjuste in this.ajustes) {
						try {
							if (linhaAjuste.Ajuste.Restaurar()) {
								restauradas++;
							}
						} catch (Exception ex) {
							falhas.Add(linhaAjuste.Titulo + " · " + ex.Message);
						}
					}
				}
			} catch (Exception ex) {
				falhas.Add(ex.Message);
			}
			this.AtualizarAjustes();
			string resumo = "Preferências restauradas: " + restauradas + ".";
			// For example, 3 restored and 1 failure show "Preferências restauradas: 3. Falhas: 1."
			// in the status line, plus a dialog that lists each failure.
			this.MostrarMensagem((falhas.Count == 0) ? resumo : (resumo + " Falhas: " + falhas.Count + "."));
			if (falhas.Count > 0) {
				MessageBox.Show(this.Janela, resumo + "\n\n" + string.Join("\n", falhas), "Hyper · Restauração", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}
		
		/// <summary>
		/// Resolves a shortcut destination in three stages: "hyper:" names open tool windows, known
		/// settings URIs and the Task Manager path switch to an internal page, and anything else is
		/// shell-executed. The table lookup ignores case, but the "hyper:" checks are exact ordinal
		/// comparisons.
		/// </summary>
		private void AbrirConfiguracao(string destino) {
			Dictionary<string, string> paginasInternas = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase) {
				{ "ms-settings:startupapps", "Inicializacao" },
				{ "ms-settings:storagesense", "Armazenamento" },
				{ "ms-settings:storagepolicies", "Armazenamento" },
				{ "ms-settings:powersleep", "Energia" },
				{ "ms-settings:gaming-gamemode", "Jogos" },
				{ "ms-settings:gaming-gamedvr", "Jogos" },
				{ "ms-settings:about", "Dispositivo" },
				{ "ms-settings:network", "Rede" },
				{ "selvitec:entrada", "Entrada" },
				{ "selvitec:gpu", "Gpu" },
				{ System.IO.Path.Combine(Environment.SystemDirectory, "Taskmgr.exe"), "Memoria" }
			};
			if (destino == "hyper:mouse") {
				FerramentasJanela.AbrirMouse(this.Janela);
				return;
			}
			if (destino == "hyper:biblioteca") {
				// The library window receives a callback that switches the panel to the GPU page.
				FerramentasJanela.AbrirBiblioteca(this.Janela, delegate {
					this.Navegar("Gpu");
				});
				return;
			}
			if (destino == "hyper:monitor") {
				FerramentasJanela.AbrirMonitor(this.Janela);
				return;
			}
			if (destino == "hyper:rede") {
				FerramentasJanela.AbrirRede(this.Janela);
				return;
			}
			if (destino == "hyper:overlay") {
				FerramentasJanela.AbrirOverlay(this.Janela);
				return;
			}
			if (destino == "hyper:clipes") {
				FerramentasJanela.AbrirClipes(this.Janela);
				return;
			}
			if (destino == "hyper:comparar") {
				FerramentasJanela.AbrirComparacao(this.Janela);
				return;
			}
			if (destino == "hyper:seguranca") {
				FerramentasJanela.AbrirSeguranca(this.Janela);
				return;
			}
			string pagina;
			// The Task Manager key is a full path under the system directory, so only that exact
			// path (ignoring case) leads to the Memoria page.
			if (paginasInternas.TryGetValue(destino, out pagina)) {
				this.Navegar(pagina);
				return;
			}
			try {
				ProcessStartInfo processStartInfo = new ProcessStartInfo(destino);
				processStartInfo.UseShellExecute = true;
				// The `Process` object is disposed at once. This releases only the handle and
				// leaves the started program running.
				using (Process.Start(processStartInfo)) {
				}
			} catch (Exception ex) {
				this.MostrarMensagem("Não foi possível abrir esta ferramenta. " + ex.Message);
			}
		}
		
		/// <summary>
		/// Rounds to a whole percentage, so 42.6 becomes "43%". A missing value shows a dash.
		/// </summary>
		private static string Percentual(double? valor) {
			if (valor == null) {
				return "—";
			}
			return valor.Value.ToString("N0", Painel.Cultura) + "%";
		}
		
		/// <summary>
		/// Treats the input as bytes per second and converts it with decimal units. For example,
		/// 250000 gives 2.0 Mb/s, and 50000 gives 0.4 Mb, which is shown as "400 kb/s".
		/// </summary>
		private static string Velocidade(double? bytes) {
			if (bytes == null) {
				return "—";
			}
			double megabits = bytes.Value * 8.0 / 1000000.0;
			if (megabits >= 1.0) {
				return megabits.ToString("N1", Painel.Cultura) + " Mb/s";
			}
			return (megabits * 1000.0).ToString("N0", Painel.Cultura) + " kb/s";
		}
		
		/// <summary>
		/// Builds a ring arc of radius 35.5 around (43, 43), starting at the top and sweeping
		/// clockwise in proportion to `fracao`. For example, 0.25 gives an angle of π/2 and ends at
		/// (78.5, 43).
		/// </summary>
		private static Geometry Arco(double fracao) {
			if (fracao <= 0.0) {
				return Geometry.Empty;
			}
			Point centro = new Point(43.0, 43.0);
			// A full circle needs an ellipse, because an arc whose start and end points coincide
			// draws nothing.
			if (fracao >= 1.0) {
				return new EllipseGeometry(centro, 35.5, 35.5);
			}
			double angulo = 2 * Math.PI * fracao;
			Point inicio = new Point(centro.X, centro.Y - 35.5);
			Point fim = new Point(centro.X + 35.5 * Math.Sin(angulo), centro.Y - 35.5 * Math.Cos(angulo));
			PathFigure figura = new PathFigure {
				StartPoint = inicio
			};
			// The large-arc flag must be set past one half, or WPF would take the shorter way
			// round.
			figura.Segments.Add(new ArcSegment(fim, new Size(35.5, 35.5), 0.0, fracao > 0.5, SweepDirection.Clockwise, true));
			return new PathGeometry(new PathFigure[]
			{
				figura
			});
		}
		
		/// <summary>
		/// Each call adds another handler, so calling it twice for the same name runs the action
		/// twice per click.
		/// </summary>
		private void Clique(string nome, Action acao) {
			this.Obter<Button>(nome).Click += delegate(object sender, RoutedEventArgs args) {
			acao();
			};
		}
		
		/// <summary>
		/// `FindName` returns null for an unknown name, which the cast passes through. A found
		/// element of another type makes the cast throw.
		/// </summary>
		private T Obter<T>(string nome) where T : class {
			return (T)this.Janela.FindName(nome);
		}
		
		/// <summary>
		/// Raises `LiveRegionChanged` so assistive technology can announce the new text.
		/// `FromElement` returns null when no automation peer exists for the element yet.
		/// </summary>
		private void MostrarMensagem(string texto) {
			TextBlock textBlock = this.Obter<TextBlock>("Mensagem");
			textBlock.Text = Idioma.Texto(texto);
			AutomationPeer automationPeer = UIElementAutomationPeer.FromElement(textBlock);
			if (automationPeer != null) {
				automationPeer.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
			}
		}
		
		/// <summary>
		/// Page names used for navigation. `ControlarMonitor` keeps the timer running only on
		/// "Inicio", "Desempenho", "Memoria" and "HardwareMonitor".
		/// </summary>
		private static readonly string[] Paginas = new string[] {
			"Inicio",
			"Manutencao",
			"Desempenho",
			"Catalogo",
			"SistemaLeve",
			"Otimizar",
			"Aparencia",
			"Explorador",
			"Privacidade",
			"Jogos",
			"Gpu",
			"Entrada",
			"Energia",
			"Memoria",
			"Processos",
			"Inicializacao",
			"Servicos",
			"Armazenamento",
			"Rede",
			"Dispositivo",
			"Ferramentas",
			"Sobre",
			"HardwareMonitor",
			"Perfis",
			"Mouse",
			"Teclado",
			"Configuracoes"
		};
		
		/// <summary>
		/// One before-and-after row for a measured resource, with a signed difference and flags for
		/// whether the change is good or bad.
		/// </summary>
		internal sealed class ComparacaoRecurso {
			public string Titulo {
				get;
				private set;
			}
		
			public string Antes {
				get;
				private set;
			}
		
			public string Depois {
				get;
				private set;
			}
		
			public string Diferenca {
				get;
				private set;
			}
		
			public bool Favoravel {
				get;
				private set;
			}
		
			public bool Desfavoravel {
				get;
				private set;
			}

			/// <summary>
			/// `escalaDelta` scales only the difference, and any scale other than 1 switches the
			/// values to two decimals. For example, antes 40, depois 35.5 and menorMelhor true give
			/// a delta of -4.5 and `Favoravel` true. When either value is missing, both flags stay
			/// false.
			/// </summary>
			internal ComparacaoRecurso(string titulo, double? antes, double? depois, string unidade, string unidadeDelta, bool menorMelhor, double escalaDelta = 1.0) {
				this.Titulo = titulo;
				string format = (escalaDelta == 1.0) ? "N1" : "N2";
				this.Antes = ((antes == null) ? "—" : (antes.Value.ToString(format, Painel.Cultura) + unidade));
				this.Depois = ((depois == null) ? "—" : (depois.Value.ToString(format, Painel.Cultura) + unidade));
				if (antes == null || depois == null) {
					this.Diferenca = "Indisponível";
					return;
				}
				double delta = Math.Round((depois.Value - antes.Value) * escalaDelta, 1);
				// A delta that rounds to 0.0 shows "Sem variação" and leaves both flags false.
				this.Diferenca = ((delta == 0.0) ? "Sem variação" : (delta.ToString("+#,##0.0;-#,##0.0", Painel.Cultura) + unidadeDelta));
				this.Favoravel = (menorMelhor ? (delta < 0.0) : (delta > 0.0));
				this.Desfavoravel = (menorMelhor ? (delta > 0.0) : (delta < 0.0));
			}
		}
	
		/// <summary>
		/// One before-and-after row for an on/off preference. An unknown earlier state is shown as
		/// the Windows default.
		/// </summary>
		internal sealed class ComparacaoAjuste {
			public string Titulo {
				get;
				private set;
			}
		
			public string Antes {
				get;
				private set;
			}
		
			public string Depois {
				get;
				private set;
			}
		
			public bool Mudou {
				get;
				private set;
			}

			internal ComparacaoAjuste(string titulo, bool? antes, bool depois) {
				this.Titulo = titulo;
				this.Antes = ((antes == null) ? "Padrão do Windows" : Painel.ComparacaoAjuste.TextoEstado(antes.Value));
				this.Depois = Painel.ComparacaoAjuste.TextoEstado(depois);
				// A null `antes` always counts as a change. For example, null before and true
				// after give Mudou true.
				this.Mudou = (antes.GetValueOrDefault() != depois || antes == null);
			}
		
			private static string TextoEstado(bool estado) {
				if (!estado) {
					return "Desativado";
				}
				return "Ativado";
			}
		}
	
		/// <summary>
		/// A catalog entry whose `Selecionado` notifies only on a real change, so repeated
		/// assignments don't refresh bindings.
		/// </summary>
		private sealed class AppCatalogo : INotifyPropertyChanged {
			private bool selecionado;

			public string Nome {
				get;
				private set;
			}
		
			public string Id {
				get;
				private set;
			}
		
			public string Categoria {
				get;
				private set;
			}
		
			public string Sigla {
				get;
				private set;
			}

			public bool Selecionado {
				get {
					return selecionado;
				}
				set {
					if (value == selecionado) {
						return;
					}
					selecionado = value;
					PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
					if (propertyChangedEventHandler != null) {
						propertyChangedEventHandler(this, new PropertyChangedEventArgs("Selecionado"));
					}
				}
			}

			public event PropertyChangedEventHandler PropertyChanged;

			internal AppCatalogo(string nome, string id, string categoria, string sigla) {
				this.Nome = nome;
				this.Id = id;
				this.Categoria = categoria;
				this.Sigla = sigla;
			}
		}
	
		/// <summary>
		/// The bound row for one adjustment. `Atualizar` reads the state, `Escolha` holds the
		/// direction chosen for configurable adjustments, and the other flags are derived from
		/// these.
		/// </summary>
		internal sealed class LinhaAjuste : INotifyPropertyChanged {
			private bool? estadoAtual;

			private string escolha;

			internal string Grupo {
				get;
				private set;
			}

			internal IAjuste Ajuste {
				get;
				private set;
			}

			internal bool Aplicado { get; private set; }

			internal bool Disponivel { get; private set; }

			public string Titulo {
				get;
				private set;
			}
			
			public string Descricao {
				get;
				private set;
			}

			public string Estado {
				get;
				private set;
			}
			
			public string TextoAplicar {
				get {
					return "Aplicar";
				}
			}

			public bool EscolherAtivar {
				get {
					return this.escolha == "Ativar";
				}
			}

			public bool EscolherDesativar {
				get {
					return this.escolha == "Desativar";
				}
			}
			
			public Visibility VisibilidadeOpcoes {
				get {
					if (this.Ajuste is IAjusteConfiguravel) {
						return Visibility.Visible;
					}
					return Visibility.Collapsed;
				}
			}

			/// <summary>
			/// Values other than "Ativar" and "Desativar" are ignored. A valid value recomputes
			/// `PodeAplicar` and refreshes every binding.
			/// </summary>
			public string Escolha {
				get {
					return this.escolha;
				}
				set {
					if (value != "Ativar" && value != "Desativar") {
						return;
					}
					this.escolha = value;
					this.AtualizarBotao();
					this.Notificar();
				}
			}

			/// <summary>
			/// An empty term matches every row. Otherwise the term is searched in the title,
			/// description and displayed group, ignoring case and diacritics. The group "Visual" is
			/// searched as "Aparência", so "aparencia" matches it.
			/// </summary>
			internal bool Corresponde(string termo) {
				CompareInfo compareInfo = Painel.Cultura.CompareInfo;
				string grupoExibido = ((this.Grupo == "Visual") ? "Aparência" : this.Grupo);
				return termo.Length == 0 || compareInfo.IndexOf(this.Titulo, termo, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0 || compareInfo.IndexOf(this.Descricao, termo, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0 || compareInfo.IndexOf(grupoExibido, termo, CompareOptions.IgnoreCase | CompareOptions.IgnoreNonSpace) >= 0;
			}

			/// <summary>
			/// `Ler` returns the current state, or null for the Windows default, and reports
			/// whether a saved copy exists. Any exception puts the row into the unavailable state.
			/// </summary>
			internal void Atualizar() {
				try {
					bool copia;
					bool? estado = this.Ajuste.Ler(out copia);
					this.estadoAtual = estado;
					// A null state never counts as applied, even when `Objetivo` is false.
					this.Aplicado = (estado.GetValueOrDefault() == this.Ajuste.Objetivo && estado != null);
					this.PodeRestaurar = copia;
					this.Disponivel = true;
					// AtualizarBotao reads Disponivel, so that estado must be set first.
					this.AtualizarBotao();
					this.Estado = ((estado == null) ? "Padrão do Windows" : (estado.Value ? "Ativado" : "Desativado"));
					if (copia) {
						this.Estado += "  ·  Cópia disponível";
					}
					this.Notificar();
				} catch (Exception ex) {
					this.Indisponivel(ex.Message);
				}
			}

			/// <summary>
			/// Configurable adjustments are set to the chosen direction. Other adjustments can only
			/// be moved to their fixed `Objetivo`.
			/// </summary>
			internal bool AplicarEscolha() {
				IAjuste ajuste = this.Ajuste;
				if (ajuste is IAjusteConfiguravel) {
					return ((IAjusteConfiguravel)ajuste).Configurar(this.escolha == "Ativar");
				}
				return this.Ajuste.Aplicar();
			}
		
			/// <summary>
			/// A non-configurable row can apply until it reaches its objective. A configurable row
			/// can apply when the current state differs from the choice or is unknown. For example,
			/// current true with "Desativar" chosen allows applying.
			/// </summary>
			private void AtualizarBotao() {
				this.PodeAplicar = (this.Disponivel && (!(this.Ajuste is IAjusteConfiguravel) ? (!this.Aplicado) : (this.estadoAtual.GetValueOrDefault() != (this.escolha == "Ativar") || this.estadoAtual == null)));
			}

			/// <summary>
			/// Clears every action flag, so an unreadable adjustment can't be applied or restored.
			/// </summary>
			internal void Indisponivel(string motivo) {
				this.Disponivel = false;
				this.Aplicado = false;
				this.PodeAplicar = false;
				this.PodeRestaurar = false;
				this.Estado = "Indisponível · " + motivo;
				this.Notificar();
			}
		
			public bool PodeAplicar { get; private set; }

			public bool PodeRestaurar { get; private set; }
			
			public string NomeRestaurar {
				get {
					return "Restaurar: " + this.Titulo;
				}
			}
			
			public string NomeAplicar {
				get {
					return "Aplicar configuração de " + this.Titulo;
				}
			}
			
			public event PropertyChangedEventHandler PropertyChanged;
			
			internal LinhaAjuste(string grupo, string titulo, string descricao, IAjuste ajuste) {
				this.Grupo = grupo;
				this.Titulo = titulo;
				this.Descricao = descricao;
				this.Ajuste = ajuste;
				// The initial choice follows the adjustment's objective.
				this.escolha = (ajuste.Objetivo ? "Ativar" : "Desativar");
				this.Estado = "Lendo configuração…";
			}
			
			/// <summary>
			/// An empty property name makes WPF refresh all bindings of the row. This also covers
			/// `PodeAplicar`, `PodeRestaurar`, `Aplicado` and `Estado`, which don't notify on their
			/// own.
			/// </summary>
			private void Notificar() {
				PropertyChangedEventHandler propertyChangedEventHandler = this.PropertyChanged;
				if (propertyChangedEventHandler != null) {
					propertyChangedEventHandler(this, new PropertyChangedEventArgs(string.Empty));
				}
			}
		}
	
		/// <summary>
		/// A tool shortcut. `Destino` reaches `AbrirConfiguracao` through the "Ferramenta" button
		/// command.
		/// </summary>
		private sealed class Atalho {
			public string Icone { get; private set; }

			public string Titulo { get; private set; }

			public string Descricao { get; private set; }

			internal string Destino { get; private set; }
		
			internal Atalho(string icone, string titulo, string descricao, string destino) {
				this.Icone = icone;
				this.Titulo = titulo;
				this.Descricao = descricao;
				this.Destino = destino;
			}
		}
	
		/// <summary>
		/// Keeps a rolling window of up to 40 samples and draws them as a line plus a filled area,
		/// 218 units wide. A value of 0 sits at y 75 and the ceiling at y 3.
		/// </summary>
		private sealed class Grafico {
			internal Grafico(Path linha, Path area) {
				this.linha = linha;
				this.area = area;
			}
		
			internal void Adicionar(double? valor, double? teto) {
				if (valor == null) {
					// A missing sample clears the history, so a gap restarts the chart instead of
					// joining unrelated points.
					this.valores.Clear();
					this.linha.Data = Geometry.Empty;
					this.area.Data = Geometry.Empty;
					return;
				}
				if (this.valores.Count == Painel.Grafico.Amostras) {
					this.valores.Dequeue();
				}
				this.valores.Enqueue(valor.Value);
				// At least 7 gaps are used, so with fewer than 8 samples the points stay 218/7 ≈
				// 31.1 apart and right-aligned. At 40 samples the spacing becomes 218/39 ≈ 5.59.
				double espacamento = 218.0 / Math.Max(7, this.valores.Count - 1);
				double escala;
				if (teto != null) {
					escala = teto.GetValueOrDefault();
				} else {
					// Without a ceiling, the scale is the largest sample but never below 128000,
					// so small values don't fill the height.
					escala = Math.Max(128000.0, Enumerable.Max(this.valores));
				}
				PointCollection pontos = new PointCollection();
				// The start is chosen so that the newest sample always lands at x 218.
				double x = 218.0 - espacamento * (this.valores.Count - 1);
				foreach (double amostra in this.valores) {
					// Values are clamped into the scale. For example, 64000 on a 128000 scale
					// gives y = 75 − 36 = 39.
					double y = 75.0 - 72.0 * Math.Min(1.0, Math.Max(0.0, amostra / escala));
					pontos.Add(new Point(x, y));
					x += espacamento;
				}
				// A single point gets a partner 2 units to its left, so the line has a visible
				// segment.
				if (pontos.Count == 1) {
					Point primeiro = pontos[0];
					pontos.Insert(0, new Point(primeiro.X - 2.0, primeiro.Y));
				}
				PathFigure figuraLinha = new PathFigure {
					StartPoint = pontos[0]
				};
				figuraLinha.Segments.Add(new PolyLineSegment(pontos.Skip(1), true));
				this.linha.Data = new PathGeometry(new PathFigure[]
				{
					figuraLinha
				});
				// The area is closed down to y 77, just below the zero level of the line.
				PathFigure figuraArea = new PathFigure {
					StartPoint = new Point(pontos[0].X, 77.0),
					IsClosed = true
				};
				figuraArea.Segments.Add(new PolyLineSegment(pontos, true));
				figuraArea.Segments.Add(new LineSegment(new Point(pontos[pontos.Count - 1].X, 77.0), true));
				this.area.Data = new PathGeometry(new PathFigure[]
				{
					figuraArea
				});
			}
			
			private const int Amostras = 40;
			
			private readonly Path linha;
			
			private readonly Path area;
			
			private readonly Queue<double> valores = new Queue<double>();
		}
	
		private sealed partial class ExecucaoOtimizacao
		{
			/// <summary>
			/// Count of steps that threw. `Finalizar` uses it to choose the final wording.
			/// </summary>
			public int falhas;
			
			/// <summary>
			/// Set only when every step ran without an interruption.
			/// </summary>
			public bool concluiu;
			
			public AnalisePc analise;
			
			public HardwarePc hardware;
			
			/// <summary>
			/// Collects the preference comparisons filled by the category steps. `Finalizar` counts
			/// it, so it must not be null when a run completes.
			/// </summary>
			public List<Painel.ComparacaoAjuste> comparacao;
			
			public bool limparMemoria;
			
			public bool limparTemporarios;
			
			public AplicativoAberto[] appsSelecionados;
			
			/// <summary>
			/// The ordered steps, each a log label paired with an action that receives the log
			/// callback.
			/// </summary>
			public KeyValuePair<string, Action<Action<string>>>[] etapas;
			
			public Button botao;
			
			public Painel painel;

			/// <summary>
			/// Reads the hardware and analyzes it, then logs the analysis source, reason and each
			/// GPU. The later steps reuse `hardware` and `analise`.
			/// </summary>
			public void AnalisarHardware(Action<string> log)
			{
				this.hardware = HardwarePc.Ler();
				this.analise = AnaliseLocal.Analisar(this.hardware, log);
				log(this.analise.Origem + " · " + this.analise.Motivo);
				foreach (string gpu in this.hardware.Gpus)
				{
					log("GPU detectada · " + gpu);
				}
				this.painel.NaInterface(this.ExibirAnalise);
			}
			
			public void AplicarEnergia(Action<string> log)
			{
				// Falls back to a rule-based analysis of a fresh hardware reading when the
				// analysis step hasn't filled `analise`.
				AnalisePc analisePc = this.analise ?? AnalisePc.PorRegras(HardwarePc.Ler());
				ConfiguracaoEnergia configuracaoEnergia = analisePc.Energia();
				log(string.Concat(new object[]
				{
					"CPU máxima · Tomada: ",
					configuracaoEnergia.MaxAC,
					"% · Bateria: ",
					configuracaoEnergia.MaxDC,
					"%"
				}));
				this.painel.EditorEnergia().Aplicar(this.painel.consultaEnergia.Atual(), configuracaoEnergia, log);
				// Clears `planosCarregados` after the plan has been edited.
				this.painel.planosCarregados = false;
				this.painel.NaInterface(this.ExibirEnergia);
			}
			
			public void AplicarGpu(Action<string> log)
			{
				// Uses the cards from the analysis step when available, otherwise asks
				// `Sistema.Gpus()`.
				this.painel.AplicarGpuConhecida((this.hardware == null) ? Sistema.Gpus() : this.hardware.Placas, log);
			}
			
			public void ConfigurarJogos(Action<string> log)
			{
				this.painel.ConfigurarCategoria("Jogos", log, this.comparacao);
			}
			
			public void ConfigurarVisual(Action<string> log)
			{
				this.painel.ConfigurarCategoria("Visual", log, this.comparacao);
			}
			
			public void ConfigurarExplorador(Action<string> log)
			{
				this.painel.ConfigurarCategoria("Explorador", log, this.comparacao);
			}
			
			public void ConfigurarPrivacidade(Action<string> log)
			{
				this.painel.ConfigurarCategoria("Privacidade", log, this.comparacao);
			}
			
			/// <summary>
			/// Runs only when the temporary-files option was checked for this run. Otherwise it
			/// logs how to include it.
			/// </summary>
			public void LimparTemporarios(Action<string> log)
			{
				if (this.limparTemporarios)
				{
					this.painel.LimparTemporariosAutomaticamente(log);
					return;
				}
				log("Para incluir a limpeza nesta execução, marque Excluir temporários antigos no painel.");
			}
			
			public void ReduzirMemoria(Action<string> log)
			{
				if (this.limparMemoria)
				{
					this.painel.ReduzirMemoriaDuranteOtimizacao(this.appsSelecionados, log);
					return;
				}
				log("Redução de RAM desmarcada para esta execução.");
			}
			
			/// <summary>
			/// Runs the steps in order and checks before each one whether the panel closed or a
			/// stop was requested. An interruption returns without setting `concluiu`.
			/// </summary>
			public void Executar(Action<string> log)
			{
				Progresso progresso = new Progresso();
				progresso.indice = 0;
				while (progresso.indice < this.etapas.Length)
				{
					Passo passo = new Passo();
					passo.progresso = progresso;
					passo.execucao = this;
					if (this.painel.fechada || (this.painel.execucaoJanela != null && this.painel.execucaoJanela.Parar))
					{
						return;
					}
					passo.etapa = this.etapas[progresso.indice];
					log(passo.etapa.Key);
					this.painel.NaInterface(passo.Exibir);
					try
					{
						passo.etapa.Value(log);
					}
					catch (Exception ex)
					{
						this.falhas++;
						log(passo.etapa.Key + " · Pendência · " + ex.Message);
					}
					progresso.indice++;
				}
				this.concluiu = true;
			}
			
			/// <summary>
			/// Re-enables the run button and both option checkboxes. An interrupted run keeps the
			/// current progress value and points to the history.
			/// </summary>
			public void Finalizar()
			{
				this.botao.IsEnabled = true;
				this.botao.Content = "Executar PC Fast";
				this.painel.Obter<CheckBox>("IncluirMemoriaOtimizacao").IsEnabled = true;
				this.painel.Obter<CheckBox>("IncluirTemporariosOtimizacao").IsEnabled = true;
				if (!this.concluiu)
				{
					if (this.painel.execucaoJanela != null)
					{
						this.painel.execucaoJanela.Concluir("Interrompido. Os ajustes já aplicados foram preservados.");
					}
					this.painel.ExibirEtapaOtimizacao(this.painel.Obter<ProgressBar>("ProgressoOtimizacao").Value, "Interrompido", "Abra o histórico para conferir as etapas aplicadas.");
					return;
				}
				string mensagem = (this.falhas == 0) ? "Otimização concluída. Ajustes confirmados." : ("Otimização encerrada com " + this.falhas + " etapas pendentes. Confira o histórico.");
				// For example, 12 comparisons with 5 changed and 1 failure show "Com pendências"
				// and "5 preferências alteradas · 12 verificadas. 1 etapas precisam de revisão."
				this.painel.ExibirEtapaOtimizacao(100.0, (this.falhas == 0) ? "Concluído" : "Com pendências", string.Concat(new object[]
				{
					this.comparacao.Count((Painel.ComparacaoAjuste item) => item.Mudou),
					" preferências alteradas · ",
					this.comparacao.Count,
					" verificadas.",
					(this.falhas > 0) ? (" " + this.falhas + " etapas precisam de revisão.") : ""
				}));
				this.painel.Obter<TextBlock>("EstadoOperacao").Text = mensagem;
				if (this.painel.execucaoJanela != null)
				{
					this.painel.execucaoJanela.Concluir(mensagem);
				}
				this.painel.MostrarMensagem(mensagem);
			}
		}
	}
}
