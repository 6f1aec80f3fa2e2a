/*
 * Translates interface strings between Brazilian Portuguese and English with one
 * Portuguese-to-English table, which is read in either direction depending on the static Ingles
 * flag. Carregar sets that flag from the current user's registry. Texto maps a single string.
 * Aplicar walks a WPF element tree and passes the text, content, headers and tooltips it finds
 * through Texto. Because the same table serves both directions, flipping Ingles and calling
 * Aplicar again on a window that is already translated converts the shown strings back, and
 * strings that no step of Texto can match stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;

namespace SelviTec {
internal static class Idioma {
/// <summary>
/// True produces English output and false produces Portuguese. Only Carregar writes it here, while
/// Texto, Cultura and the license consent prompt read it, so it must be set before windows are
/// built or translated.
/// </summary>
internal static bool Ingles;
/// <summary>
/// Keys are the Portuguese text exactly as the interface shows it, including capitals, ellipses and
/// the "  ›" suffixes, and values are the English text; lookups are ordinal, so case and accents
/// must agree. Several keys share one English value, such as "Settings" from both "Configurações"
/// and "Ajustes", so a reverse lookup of such a value can yield only one of them. Pairs whose key
/// equals the value, like "Sensor", make the reverse lookup hand back the same text.
/// </summary>
static readonly Dictionary<string, string> Traducoes = new Dictionary<string, string>(StringComparer.Ordinal) {
{ "Painel", "Dashboard" },
{ "Manutenção", "Maintenance" },
{ "Desempenho", "Performance" },
{ "Meu PC", "My PC" },
{ "Todos os ajustes", "All settings" },
{ "Sistema leve", "Lightweight system" },
{ "Aparência", "Appearance" },
{ "Privacidade", "Privacy" },
{ "Explorador", "File Explorer" },
{ "Jogos", "Games" },
{ "Mouse e teclado", "Mouse and keyboard" },
{ "Perfis", "Profiles" },
{ "Teclado", "Keyboard" },
{ "Placa de vídeo", "Graphics card" },
{ "Energia", "Power" },
{ "Memória", "Memory" },
{ "Processos", "Processes" },
{ "Inicialização", "Startup" },
{ "Serviços", "Services" },
{ "Instalar apps", "Install apps" },
{ "Armazenamento", "Storage" },
{ "Rede", "Network" },
{ "Ferramentas", "Tools" },
{ "Configurações", "Settings" },
{ "Sobre", "About" },
{ "Principal", "Main" },
{ "PRINCIPAL", "MAIN" },
{ "AJUSTES DO WINDOWS", "WINDOWS SETTINGS" },
{ "RECURSOS DO SISTEMA", "SYSTEM RESOURCES" },
{ "SUPORTE", "SUPPORT" },
{ "Buscar ajustes", "Search settings" },
{ "Pronto.", "Ready." },
{ "Pronto", "Ready" },
{ "Otimização para jogos", "Gaming optimization" },
{ "Executar PC Fast", "Run PC Fast" },
{ "Executar perfil PC Fast", "Run PC Fast profile" },
{ "PC Fast · Otimização para jogos", "PC Fast · Gaming optimization" },
{ "Restaurar alterações", "Restore changes" },
{ "Restaurar todos", "Restore all" },
{ "RESTAURAÇÃO", "RESTORE" },
{ "Proteção do sistema", "System protection" },
{ "Crie ou consulte pontos do Windows.", "Create or view Windows restore points." },
{ "Gerenciar pontos", "Manage restore points" },
{ "ARQUIVOS PARA LIMPAR", "FILES TO CLEAN" },
{ "Análise sob demanda", "Scan on demand" },
{ "Temporários antigos, com seleção antes de excluir.", "Old temporary files, reviewed before deletion." },
{ "Analisar limpeza", "Scan temporary files" },
{ "MEMÓRIA RAM", "RAM MEMORY" },
{ "Uso atual da memória física.", "Current physical memory use." },
{ "Revisar memória", "Review memory" },
{ "Ajustes recomendados", "Recommended settings" },
{ "Gerenciar GPU por jogo", "Manage GPU per game" },
{ "NVIDIA e AMD · detecção durante a otimização", "NVIDIA and AMD · detected during optimization" },
{ "Incluir limpeza de RAM", "Include RAM cleanup" },
{ "Excluir temporários antigos", "Delete old temporary files" },
{ "Aguardando início.", "Waiting to start." },
{ "Recomendações de energia adaptadas ao hardware.", "Power recommendations tailored to your hardware." },
{ "Instalar aplicativos essenciais", "Install essential apps" },
{ "Monitoramento em tempo real", "Real-time monitoring" },
{ "Abrir desempenho", "Open performance" },
{ "Processador", "Processor" },
{ "Disco", "Disk" },
{ "Memória RAM", "RAM memory" },
{ "Acesso rápido", "Quick access" },
{ "Cópias de restauração", "Restore copies" },
{ "Ajustes com valores anteriores salvos.", "Settings with saved previous values." },
{ "Revisar ajustes  ›", "Review settings  ›" },
{ "Memória  ›", "Memory  ›" },
{ "Inicialização  ›", "Startup  ›" },
{ "Limpeza  ›", "Cleanup  ›" },
{ "Ferramentas  ›", "Tools  ›" },
{ "Abrir execução", "Show activity" },
{ "Recolher execução", "Hide activity" },
{ "Histórico", "History" },
{ "Antes e depois", "Before and after" },
{ "Ajustes", "Settings" },
{ "Copiar histórico", "Copy history" },
{ "Preparando a execução…", "Preparing to run…" },
{ "Ver histórico da execução", "Show activity history" },
{ "Parar", "Stop" },
{ "Fechar", "Close" },
{ "Parar interrompe as próximas etapas. Os ajustes já aplicados ficam disponíveis para restauração.", "Stop skips the next steps. Changes already applied remain available for restoration." },
{ "Ajusta energia, GPU por jogo, entrada e preferências do Windows. A captura de jogos e a aceleração do ponteiro podem ser desativadas.", "Adjusts power, GPU per game, input and Windows preferences. Game recording and pointer acceleration may be disabled." },
{ "Desempenho e armazenamento", "Performance and storage" },
{ "Jogos e sistema", "Games and system" },
{ "Acesse as operações e os configuradores do Hyper.", "Access Hyper tools and settings." },
{ "Aplicar", "Apply" },
{ "Restaurar", "Restore" },
{ "Ativar", "Enable" },
{ "Desativar", "Disable" },
{ "Ativado", "Enabled" },
{ "Desativado", "Disabled" },
{ "Configurar", "Configure" },
{ "Executar", "Run" },
{ "Atualizar lista", "Refresh list" },
{ "Atualizar", "Refresh" },
{ "Recarregar informações", "Reload information" },
{ "Exportar relatório…", "Export report…" },
{ "Expandir tudo", "Expand all" },
{ "Zerar mín./máx.", "Reset min/max" },
{ "Exportar CSV…", "Export CSV…" },
{ "Aguardando leitura…", "Waiting for readings…" },
{ "Sensor", "Sensor" },
{ "Atual", "Current" },
{ "Minimo", "Minimum" },
{ "Maximo", "Maximum" },
{ "Uso total", "Total usage" },
{ "Temperatura do chip", "Chip temperature" },
{ "Em uso", "In use" },
{ "Total utilizável", "Usable total" },
{ "Disponível", "Available" },
{ "Recebendo", "Receiving" },
{ "Enviando", "Sending" },
{ "Uso", "Usage" },
{ "Temperatura", "Temperature" },
{ "VRAM em uso", "VRAM in use" },
{ "VRAM total", "Total VRAM" },
{ "Clock gráfico", "Graphics clock" },
{ "Potência", "Power" },
{ "Ventoinha", "Fan" },
{ "Placa-mãe", "Motherboard" },
{ "Gráficos", "Graphics" },
{ "Sistema", "System" },
{ "Slots", "Slots" },
{ "PROCESSADOR", "PROCESSOR" },
{ "MEMÓRIA", "MEMORY" },
{ "GRÁFICOS", "GRAPHICS" },
{ "Modelo", "Model" },
{ "Fabricante", "Manufacturer" },
{ "Núcleos físicos", "Physical cores" },
{ "Processadores lógicos", "Logical processors" },
{ "Versão", "Version" },
{ "Data informada", "Reported date" },
{ "Soquete informado", "Reported socket" },
{ "Virtualização no firmware", "Firmware virtualization" },
{ "Slots informados", "Reported slots" },
{ "Indisponível", "Unavailable" },
{ "Carregando…", "Loading…" },
{ "Carregando...", "Loading..." },
{ "Aparência e opções locais do Hyper.", "Appearance and local Hyper settings." },
{ "Azul", "Blue" },
{ "Escuro", "Dark" },
{ "Transições entre as telas do Hyper", "Animate Hyper page transitions" },
{ "Iniciar com o Windows", "Start with Windows" },
{ "Abrir o Hyper ao entrar nesta conta do Windows. A inicialização usa as permissões normais da conta e mostra a janela do programa.", "Open Hyper when you sign in to this Windows account. Startup uses normal account permissions and displays the application window." },
{ "Atualizações", "Updates" },
{ "Consulte as novidades e versões no site da Obrevo Code. Esta versão não baixa nem instala atualizações automaticamente.", "Check news and releases on the Obrevo Code website. This version does not download or install updates automatically." },
{ "Segurança e restauração", "Safety and restore" },
{ "Histórico da execução", "Activity history" },
{ "Mostra os detalhes somente quando você escolher abrir.", "Show details only when you choose to open them." },
{ "Abra a proteção do sistema para criar ou consultar pontos de restauração. As cópias dos ajustes do Hyper ficam disponíveis em Restaurar alterações.", "Open System Protection to create or view restore points. Hyper setting backups are available under Restore changes." },
{ "Pacotes de ajustes e perfis personalizados. Importe somente perfis compatíveis com o catálogo do Hyper.", "Setting packages and custom profiles. Only import profiles compatible with the Hyper catalog." },
{ "Padrão anterior", "Previous settings" },
{ "Salvar perfil personalizado…", "Save custom profile…" },
{ "Importar perfil…", "Import profile…" },
{ "Restaura as preferências salvas pelo Hyper. Arquivos excluídos definitivamente não são recuperados.", "Restore preferences saved by Hyper. Permanently deleted files cannot be recovered." },
{ "Energia adaptada ao PC, GPU por jogo, entrada e preferências do Windows. A limpeza segue as opções marcadas no painel.", "Power tailored to your PC, GPU per game, input and Windows settings. Cleanup follows the options checked on the dashboard." },
{ "Mostra as preferências encontradas e pede confirmação antes de aplicar.", "Preview the preferences and confirm before applying them." },
{ "Preferências de entrada reversíveis. Os ajustes não modificam a taxa USB nem garantem menor latência física.", "Reversible input preferences. These settings do not change USB polling rate or guarantee lower physical latency." },
{ "Repetição de teclas e filtros de acessibilidade. Cada mudança guarda a configuração anterior.", "Key repeat and accessibility filters. Each change saves the previous setting." },
{ "Desligar a aceleração do ponteiro", "Disable pointer acceleration" },
{ "Preserva a sensibilidade escolhida no Windows.", "Preserve the sensitivity selected in Windows." },
{ "Repetição mais rápida", "Faster key repeat" },
{ "Desligar Teclas de Filtro", "Disable Filter Keys" },
{ "Ler configuração atual", "Read current settings" },
{ "Restaurar mouse e teclado", "Restore mouse and keyboard" },
{ "Opções de acessibilidade", "Accessibility options" },
{ "Taxa de atualização do monitor", "Monitor refresh rate" },
{ "Agendamento de GPU por hardware", "Hardware-accelerated GPU scheduling" },
{ "Verificação do Windows", "Windows checks" },
{ "Executar verificações", "Run checks" },
{ "Abrir como administrador", "Run as administrator" },
{ "Reparo e restauração", "Repair and restore" },
{ "Reparar componentes do Windows", "Repair Windows components" },
{ "Ferramentas individuais", "Individual tools" },
{ "Arquivos do sistema", "System files" },
{ "Imagem do Windows", "Windows image" },
{ "Unidade do Windows", "Windows drive" },
{ "Cache de DNS", "DNS cache" },
{ "Verificar arquivos", "Check files" },
{ "Consultar integridade", "Check health" },
{ "Verificar disco", "Check disk" },
{ "Limpar cache", "Clear cache" },
{ "Reparo completo · DISM + SFC", "Full repair · DISM + SFC" },
{ "Reparar arquivos · SFC", "Repair files · SFC" },
{ "Reparar imagem · DISM", "Repair image · DISM" },
{ "Pontos de restauração do Windows", "Windows restore points" },
{ "Rede, dispositivos e aplicativos", "Network, devices and apps" },
{ "Renovar endereço IP", "Renew IP address" },
{ "Redefinir rede", "Reset network" },
{ "Reiniciar impressão", "Restart printing" },
{ "Reiniciar áudio", "Restart audio" },
{ "Reiniciar Bluetooth", "Restart Bluetooth" },
{ "Reiniciar Windows Explorer", "Restart Windows Explorer" },
{ "Atualizar ícones", "Refresh icons" },
{ "Procurar hardware", "Scan for hardware" },
{ "Reparar cache da Microsoft Store", "Repair Microsoft Store cache" },
{ "Redefinir Windows Update", "Reset Windows Update" },
{ "Tela preta ou vídeo congelado", "Black screen or frozen video" },
{ "Limpeza de temporários", "Temporary file cleanup" },
{ "Analisar arquivos", "Scan files" },
{ "Limpeza de memória", "Memory cleanup" },
{ "Analisar temporários", "Scan temporary files" },
{ "Área de recuperação", "Recovery area" },
{ "Selecionar todos", "Select all" },
{ "Mover para recuperação", "Move to recovery" },
{ "Excluir definitivamente", "Permanently delete" },
{ "Restaurar arquivos", "Restore files" },
{ "Biblioteca de jogos", "Game library" },
{ "Clipes e gravação", "Clips and recording" },
{ "Overlay de recursos", "Resource overlay" },
{ "Teste do mouse", "Mouse test" },
{ "Teste de monitor", "Monitor test" },
{ "Rede e velocidade", "Network and speed" },
{ "Comparar resultados de GPU", "Compare GPU results" },
{ "Segurança e IA", "Security and AI" },
{ "Apps de inicialização", "Startup apps" },
{ "Idioma", "Language" },
{ "Idioma da interface", "Interface language" },
{ "Português (Brasil)", "Português (Brasil)" },
{ "English", "English" },
{ "Preparando", "Preparing" },
{ "Concluído", "Completed" },
{ "Com pendências", "Needs attention" },
{ "Interrompido", "Stopped" },
{ "Detectar CPU, RAM, GPU e bateria", "Detect CPU, RAM, GPU and battery" },
{ "Priorizar desempenho da CPU", "Prioritize CPU performance" },
{ "Detectar jogos e priorizar a placa de vídeo", "Detect games and prioritize the graphics card" },
{ "Configurar mouse e teclado", "Configure mouse and keyboard" },
{ "Configurar recursos de jogos", "Configure gaming features" },
{ "Reduzir efeitos visuais do Windows", "Reduce Windows visual effects" },
{ "Ajustar o Explorador de arquivos", "Adjust File Explorer" },
{ "Aplicar preferências de privacidade", "Apply privacy preferences" },
{ "Limpar arquivos temporários antigos", "Clean old temporary files" },
{ "Revisar o uso de memória", "Review memory use" },
{ "Medição final", "Final measurement" },
{ "Medição inicial", "Initial measurement" }
};
/// <summary>
/// This is evaluated on every read, so it follows later changes to Ingles; GetCultureInfo returns a
/// cached read-only instance.
/// </summary>
internal static CultureInfo Cultura { get { return CultureInfo.GetCultureInfo(Ingles ? "en-US" : "pt-BR"); } }

/// <summary>
/// Only the exact value "en-US" selects English. A missing key, a missing value (which defaults to
/// "pt-BR"), any other value or any registry error all leave the interface in Portuguese.
/// </summary>
internal static void Carregar() {
try { using (var chave = Registry.CurrentUser.OpenSubKey(@"Software\SelviTec\Interface")) Ingles = chave != null && Convert.ToString(chave.GetValue("Idioma", "pt-BR")) == "en-US"; }
catch (Exception) { Ingles = false; }
}
/// <summary>
/// This passes the table to IdiomaComplemento.Adicionar the first time any member of Idioma is
/// touched, so whatever that call does to the table is done before the first lookup or the first
/// read of Ingles.
/// </summary>
static Idioma() { IdiomaComplemento.Adicionar(Traducoes); }
/// <summary>
/// The steps are tried in this order: exact match, line split, greeting prefix, split on " · ", and
/// finally replacement of the longest known prefix. The first step that applies decides the result,
/// and null or empty input is returned unchanged.
/// </summary>
internal static string Texto(string original) {
string traduzido;
if (string.IsNullOrEmpty(original)) return original;
if (Ingles && Traducoes.TryGetValue(original, out traduzido)) return traduzido;
// In Portuguese mode the table is scanned by value, so an English string maps back to its key. A
// string that is already Portuguese is not a value, so it falls through to the later steps.
if (!Ingles) { var inverso = Traducoes.FirstOrDefault(p => p.Value == original); if (inverso.Key != null) return inverso.Key; }
// The text is split on '\n' only, and each line is translated by a recursive call and then
// rejoined. In English, "Pronto.\nParar" becomes "Ready.\nStop". A single line yields one element
// and skips this step.
var linhas = original.Split(new[] { '\n' }, StringSplitOptions.None);
if (linhas.Length > 1) return string.Join("\n", linhas.Select(p => Texto(p)).ToArray());
// Everything after the greeting is kept untouched. "Olá, " is 5 characters and "Hello, " is 7, so
// "Olá, X" becomes "Hello, X" and back. Because this check comes first, a greeting that also
// contains " · " is not split.
if (Ingles && original.StartsWith("Olá, ", StringComparison.Ordinal)) return "Hello, " + original.Substring(5);
if (!Ingles && original.StartsWith("Hello, ", StringComparison.Ordinal)) return "Olá, " + original.Substring(7);
// Each segment is translated on its own, so "Uso · Temperatura" becomes "Usage · Temperature" in
// English, and a segment with no match stays as written.
if (original.Contains(" · ")) return string.Join(" · ", original.Split(new[] { " · " }, StringSplitOptions.None).Select(Texto));
// This is the last resort. The table is sorted by Portuguese key length, longest first, on every
// call, so a longer phrase wins over a shorter one it begins with. "Memória RAM 8 GB" matches
// "Memória RAM" before "Memória". Only sources of at least 5 characters that differ from their
// translation and are followed by a space count. So "Processos 12" becomes "Processes 12", while
// "Uso 40%" stays as it is because "Uso" is too short.
foreach (var par in Traducoes.OrderByDescending(p => p.Key.Length)) {
var origem = Ingles ? par.Key : par.Value;
var destino = Ingles ? par.Value : par.Key;
if (origem.Length >= 5 && origem != destino && original.StartsWith(origem + " ", StringComparison.Ordinal)) return destino + original.Substring(origem.Length);
}
return original;
}

/// <summary>
/// The logical and visual trees overlap, so one visited set is shared across the whole walk to make
/// sure each node is handled once.
/// </summary>
internal static void Aplicar(DependencyObject raiz) {
Percorrer(raiz, new HashSet<DependencyObject>());
}

static void Percorrer(DependencyObject no, HashSet<DependencyObject> visitados) {
// HashSet.Add returns false for a node already in the set, so it serves as the visited check as
// well as the insert.
if (no == null || !visitados.Add(no)) return;
var texto = no as TextBlock;
// TextBlocks with more than one inline are skipped, because writing Text replaces every inline
// with a single run and would drop their separate formatting or hyperlinks. SetCurrentValue
// changes the shown value without replacing a binding or style setter that supplies it, and it is
// called only when the translation differs.
if (texto != null && texto.Inlines.Count <= 1) { var novo = Texto(texto.Text); if (novo != texto.Text) texto.SetCurrentValue(TextBlock.TextProperty, novo); }
var conteudo = no as ContentControl;
// Content and Header are translated only when they hold a plain string. Element content, such as a
// panel with its own TextBlocks, is reached later by the tree walk.
if (conteudo != null && conteudo.Content is string) { var velho = (string)conteudo.Content; var novo = Texto(velho); if (novo != velho) conteudo.SetCurrentValue(ContentControl.ContentProperty, novo); }
var cabecalho = no as HeaderedContentControl;
if (cabecalho != null && cabecalho.Header is string) { var velho = (string)cabecalho.Header; var novo = Texto(velho); if (novo != velho) cabecalho.SetCurrentValue(HeaderedContentControl.HeaderProperty, novo); }
var elemento = no as FrameworkElement;
// A string ToolTip is changed the same way, through SetCurrentValue and only when it differs.
if (elemento != null && elemento.ToolTip is string) { var velho = (string)elemento.ToolTip; var novo = Texto(velho); if (novo != velho) elemento.SetCurrentValue(FrameworkElement.ToolTipProperty, novo); }
// Logical children are walked first, then visual children. Logical children that are not
// DependencyObjects, such as plain strings, are skipped, and only Visual nodes go to
// VisualTreeHelper, which reaches template parts that have no logical parent. A control whose
// template is not yet applied has no visual children to visit.
foreach (var item in LogicalTreeHelper.GetChildren(no)) { var filho = item as DependencyObject; if (filho != null) Percorrer(filho, visitados); }
if (no is Visual) for (var i = 0; i < VisualTreeHelper.GetChildrenCount(no); i++) Percorrer(VisualTreeHelper.GetChild(no, i), visitados);
}
}

}
