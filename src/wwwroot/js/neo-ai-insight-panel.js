// NeoAIInsightPanel: reads the insight aloud with the browser's speech synthesis.
let current = null;

export const NeoAIInsightPanel = {
    speak(text, lang, dotNetRef) {
        const ended = () => dotNetRef.invokeMethodAsync('OnSpeechEnded');
        if (!('speechSynthesis' in window)) {
            setTimeout(ended);
            return;
        }
        const utterance = new SpeechSynthesisUtterance(text);
        utterance.lang = lang;
        // Only the utterance still current reports its end, so a stopped or replaced one stays
        // silent.
        utterance.onend = utterance.onerror = () => {
            if (current !== utterance) return;
            current = null;
            ended();
        };
        current = utterance;
        window.speechSynthesis.cancel();
        window.speechSynthesis.speak(utterance);
    },

    stop() {
        current = null;
        if ('speechSynthesis' in window) window.speechSynthesis.cancel();
    }
};
