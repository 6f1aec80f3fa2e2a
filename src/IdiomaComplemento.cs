/*
 * Supplies a built-in table of Portuguese interface texts paired with English translations and
 * merges it into a dictionary the caller owns. The table is one constant built from two verbatim
 * literals, with one key|value pair per line. Adicionar splits it into lines, cuts each line at
 * its first '|' and adds the pair only when the key is absent. Entries the caller already holds
 * therefore take precedence over the table.
 */
using System;
using System.Collections.Generic;

namespace SelviTec
{
    /// <summary>
    /// The class holds no state, and every call re-parses the same constant text. Calling it twice
    /// on one dictionary adds nothing the second time.
    /// </summary>
    internal static class IdiomaComplemento
    {
        /// <summary>
        /// itens is filled in place and must not be null; the caller sees the result only through
        /// it. Keys are the exact Portuguese strings, including punctuation such as a final period
        /// or the ellipsis character. A lookup must therefore use identical text, unless the
        /// caller's dictionary was created with a comparer that treats some differences as equal.
        /// </summary>
        internal static void Adicionar(Dictionary<string, string> itens)
        {
            // Each line holds the Portuguese text, a '|' and the English text. Because the literal
            // is verbatim, its line breaks come from the source file and may be \n or \r\n; the
            // split below handles both. Neither side may contain a line break. The Portuguese side
            // must not contain '|', since the first '|' ends the key, but the English side may
            // contain later '|' characters. A line such as "Olá!|Hello!" becomes key "Olá!" and
            // value "Hello!".
            const string lista = @"0 selecionados|0 selected
Analisar|Scan
Analisar recursos|Analyze resources
Analise os recursos para ver o estado deste PC.|Analyze resources to view this PC's status.
Antes|Before
Depois|After
Diferença|Difference
Apagar tela (min)|Turn off display (min)
Suspender (min)|Sleep (min)
Aplicar ajustes leves|Apply lightweight settings
Aplicar configuração|Apply settings
Aplicativos abertos por uso de RAM|Open applications by RAM usage
Aplicativos de inicialização|Startup applications
Aplique um grupo de ajustes para comparar os valores.|Apply a group of settings to compare values.
Aproximadamente 500 ms|About 500 ms
Aproximadamente 750 ms|About 750 ms
Atualizar planos|Refresh plans
Buscar por nome|Search by name
Carregar valores atuais|Load current values
Carregar valores do plano selecionado|Load selected plan values
Carregue os planos para começar.|Load power plans to begin.
Categoria|Category
Conferindo preferências do Windows…|Checking Windows preferences…
Configuração atual|Current configuration
Configurar plano de energia|Configure power plan
CPU máxima (%)|Maximum CPU (%)
CPU mínima (%)|Minimum CPU (%)
Créditos|Credits
Curto — aproximadamente 250 ms|Short — about 250 ms
Desinstalar|Uninstall
Detectar placas de vídeo|Detect graphics cards
Envio|Upload
Escolher jogo|Choose game
Executar diagnóstico|Run diagnostics
Execute a análise para escolher os arquivos.|Run a scan to select files.
Execute uma otimização para medir os recursos do PC.|Run an optimization to measure PC resources.
Explorador de arquivos|File Explorer
Gerenciar memória dos apps|Manage application memory
GPU AMD e NVIDIA|AMD and NVIDIA GPU
Gráficos de uso do computador enquanto esta tela está aberta.|Computer usage charts while this page is open.
Informações de processador, memória, Windows, gráficos e modelo do computador.|Processor, memory, Windows, graphics and computer model information.
Iniciar selecionado|Start selected
Instalar|Install
Intervalo antes de começar a repetição|Delay before key repeat starts
Jogos com cópia de restauração|Games with a restore copy
Jogos e desempenho|Gaming and performance
Lê o sistema de arquivos com CHKDSK.|Check the file system with CHKDSK.
Lendo informações do sistema…|Reading system information…
Lendo memória…|Reading memory…
Liberar memória do Hyper|Release Hyper memory
Limpa os registros de resolução de nomes com ipconfig /flushdns.|Clear DNS name resolution records using ipconfig /flushdns.
Limpar cache DNS|Clear DNS cache
Limpar seleção|Clear selection
Limpar temporários antigos|Clean old temporary files
Localiza temporários antigos para você revisar e selecionar.|Find old temporary files for review and selection.
Longo — aproximadamente 1000 ms|Long — about 1000 ms
Manter Teclas de Filtro ativadas|Keep Filter Keys enabled
Maximizar|Maximize
Minimizar|Minimize
Memória física do computador|Physical computer memory
Monitoramento e restauração|Monitoring and restore
Na bateria|On battery
Na tomada|Plugged in
Nenhum ajuste corresponde à busca.|No setting matches the search.
Nenhum aplicativo corresponde ao filtro.|No application matches the filter.
Nenhuma operação em execução.|No operation running.
O Hyper guarda a preferência anterior antes de aplicar cada ajuste.|Hyper saves the previous preference before applying each setting.
O plano de energia afeta o PC. Escolha conforme seu uso, o consumo e a temperatura.|The power plan affects the PC. Choose according to usage, power consumption and temperature.
O que o Hyper faz|What Hyper does
Olá!|Hello!
Opções|Options
Otimização e manutenção do Windows para jogar e usar no dia a dia.|Windows optimization and maintenance for gaming and everyday use.
Otimizar energia para jogos|Optimize power for gaming
Otimizar mouse e teclado|Optimize mouse and keyboard
Otimizar recursos de jogos|Optimize gaming features
Parar selecionado|Stop selected
Precisão aprimorada / aceleração do ponteiro|Enhanced precision / pointer acceleration
Preferência|Preference
Preparar uma sessão|Prepare a session
Prioridade gráfica por jogo|Graphics preference per game
Priorizar GPU de alto desempenho|Prefer high-performance GPU
Pronto para consultar.|Ready to read.
Pronto para detectar.|Ready to detect.
Recebimento|Download
Recuperação|Recovery
Recurso|Resource
Reduzir efeitos do Windows|Reduce Windows effects
Reduzir histórico|Reduce history
Reduzir prévias e dicas|Reduce previews and tips
Reduzir RAM dos selecionados|Reduce RAM of selected apps
Repetição do teclado|Keyboard repeat
Restaurar jogo|Restore game
Restaurar plano anterior|Restore previous power plan
Restaurar selecionados|Restore selected
Revisar aplicativos abertos|Review open applications
Revisar inicialização|Review startup
Selecionar|Select
Sistema mais leve|Lighter system
Sobre as leituras|About the readings
Sobre o Hyper|About Hyper
Solicitar fechamento|Request close
Teclas de Filtro|Filter Keys
Velocidade de repetição · de 0 a 31|Repeat rate · 0 to 31
Velocidade do ponteiro|Pointer speed
Ver recuperação|View recovery
Verifica arquivos protegidos com SFC /verifyonly.|Check protected files using SFC /verifyonly.
Verifique a integridade do Windows e acesse a limpeza e as ferramentas de rotina.|Check Windows integrity and access cleanup and routine tools.
Ajuste os efeitos visuais da sua conta.|Adjust visual effects for your account.
Ajustes para o uso diário e PCs com poucos recursos.|Settings for everyday use and PCs with limited resources.
Configure a captura e os recursos nativos de jogos.|Configure recording and native gaming features.
Confira o espaço livre e selecione temporários antigos para limpar.|Check free space and select old temporary files to clean.
Confira quais aplicativos abertos estão usando mais RAM.|Review which open applications use the most RAM.
Consulta se o DISM já identificou corrupção na imagem.|Check whether DISM has already detected image corruption.
Consulta a imagem do Windows, verifica arquivos protegidos e lê a unidade do sistema. Pode levar alguns minutos e requer acesso de administrador.|Check the Windows image, protected files and system drive. This can take several minutes and requires administrator access.
Execute DISM e SFC para tentar reparar arquivos danificados. Requer administrador; não faz parte da otimização para jogos.|Run DISM and SFC to attempt to repair damaged files. Requires administrator access; separate from gaming optimization.
Revise as preferências de histórico e personalização.|Review history and personalization preferences.
Revise quais programas abrem junto com o Windows.|Review which programs start with Windows.
Desative entradas da sua conta e restaure quando quiser. As outras origens podem ser gerenciadas pelo Windows.|Disable entries for your account and restore them when needed. Other sources can be managed in Windows.
Repetição mais rápida|Faster key repeat
Menor espera e maior velocidade de repetição. As teclas repetem mais cedo ao manter pressionado.|Shorter delay and higher repeat rate. Held keys begin repeating sooner.
Altera um recurso de acessibilidade. Ative somente se você não utiliza esse filtro.|Changes an accessibility feature. Apply only if you do not use this filter.
Confira e escolha a taxa suportada pelo seu monitor nas configurações de vídeo do Windows.|Check and choose a supported monitor refresh rate in Windows display settings.
A disponibilidade depende do driver e da GPU. Altere e compare nas configurações gráficas do Windows; pode exigir reiniciar.|Availability depends on your driver and GPU. Change and compare in Windows graphics settings; a restart may be needed.";
            // The leading "\n" ends the first pair so it is not joined to the first line of lista.
            // This second literal begins with a line break, so the last pair of lista stays
            // separate from the next one. All parts are constants, so the concatenation is one
            // compile-time string. The first pair begins with an underscore on both sides, and
            // that character is part of the key.
            const string pares = "_Atualizar lista|_Refresh list\n" + lista + @"
Leituras disponíveis no Windows e no driver NVIDIA. Mínimos e máximos da sessão; temperaturas, tensões ou ventoinhas sem suporte aparecem como —. Não instala drivers.|Available Windows and NVIDIA driver readings. Session minimums and maximums; unsupported temperatures, voltages and fans show —. No drivers are installed.
Uso da GPU: driver NVIDIA ou engine 3D do Windows. — indica leitura indisponível.|GPU usage: NVIDIA driver or Windows 3D engine. — means the reading is unavailable.
Disco · atividade|Disk · activity
Aguardando contadores de leitura e escrita.|Waiting for disk read and write counters.
Contadores de disco indisponíveis.|Disk counters unavailable.
Engine 3D mais ocupado|Busiest 3D engine
Atividade informada|Reported activity
Leitura|Read
Escrita|Write
Salvar perfil PC Fast|Save PC Fast profile
Exporta as escolhas de ativar/desativar dos ajustes do catálogo. Energia e executáveis de jogos não são incluídos.|Export catalog setting choices. Power plans and game executable paths are not included.
Exporta as preferências atuais lidas do Windows. Energia e executáveis de jogos não são incluídos.|Export current preferences read from Windows. Power plans and game executable paths are not included.
Solicita renovação DHCP. Pode interromper a conexão por alguns segundos.|Request a DHCP renewal. The connection may drop for a few seconds.
Reinicia o spooler sem apagar os documentos da fila.|Restart the print spooler without deleting queued documents.
Reinicia o serviço de áudio. A reprodução será interrompida por instantes.|Restart the audio service. Playback stops briefly.
Reinicia o suporte Bluetooth. Dispositivos podem desconectar temporariamente.|Restart Bluetooth support. Devices may disconnect briefly.
Reabre a barra de tarefas e a área de trabalho. As janelas de pastas podem fechar.|Reopen the taskbar and desktop. Folder windows may close.
Solicita ao Windows que atualize os ícones exibidos.|Ask Windows to refresh displayed icons.
Solicita nova detecção de dispositivos conectados.|Request a new scan for connected devices.
Abre a ferramenta WSReset do Windows para reparar o cache da loja.|Open Windows WSReset to repair the Store cache.
Reinicia os componentes e renomeia os caches como cópias. O Windows baixa novamente o necessário.|Restart components and rename caches as backups. Windows downloads the required files again.
Redefine Winsock e TCP/IP. Requer administrador e reinicialização; redes com IP fixo podem precisar de reconfiguração.|Reset Winsock and TCP/IP. Requires administrator access and a restart; static IP networks may need reconfiguration.
O atalho Win + Ctrl + Shift + B solicita ao Windows uma reinicialização do driver gráfico.|Win + Ctrl + Shift + B asks Windows to restart the graphics driver.
Cancelar|Cancel
Sim|Yes
Não|No
Concluído. Confira os detalhes.|Completed. Review the details.
Otimização concluída. Ajustes confirmados.|Optimization completed. Settings verified.
Coletando a leitura inicial do PC.|Collecting initial PC readings.
Comparando CPU, RAM e espaço em disco.|Comparing CPU, RAM and disk space.
Medindo CPU, RAM e espaço em disco.|Measuring CPU, RAM and disk space.
Aguarde a operação atual terminar.|Wait for the current operation to finish.
Falha|Failed
Pendência|Needs attention
Lendo configuração…|Reading configuration…
Conexão da licença|License connection
Informar a última conexão deste PC|Report this PC's last connection
Compartilha com a Obrevo Code somente o titular, o nome deste PC, a versão e a última conexão. O Hyper continua funcionando offline. Desligar interrompe os próximos envios; os registros anteriores permanecem na central.|Shares only the license holder, PC name, version and last connection with Obrevo Code. Hyper continues working offline. Turning this off stops future reports; previous records remain in the central.
Padrão do Windows|Windows default";
            string id;
            // Splitting on both characters leaves an empty piece between the two halves of each
            // \r\n. RemoveEmptyEntries drops those pieces and any blank line, so only text lines
            // reach the loop. Pieces are not trimmed, so leading or trailing spaces would stay
            // part of the key or value.
            foreach (string linha in pares.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // IndexOf returns -1 for a line with no '|' and 0 for a line that starts with '|'.
                // The check p <= 0 skips both, so no line without a separator and no empty key is
                // added. For "Sim|Yes", p is 3 and the line is kept.
                int p = linha.IndexOf('|'); if (p <= 0) { continue; }
                // The key is everything before the first '|' and the value is everything after it,
                // which may be empty if the line ends at the '|'. Checking ContainsKey before Add
                // keeps Add from throwing on a duplicate. A key the caller already had, or one
                // repeated later in the table, keeps its first value. With "Sim|Yes" and p = 3,
                // the key is "Sim" and the value starts at index 4, giving "Yes".
                id = linha.Substring(0, p); if (!itens.ContainsKey(id)) { itens.Add(id, linha.Substring(p + 1)); }
            }
        }
    }
}
