<%@ Control Language="C#" Inherits="controls_module_bodyMap" %>
<div class="body-map">
    <svg width="160" height="320" viewBox="0 0 160 320" role="img" aria-label="Body map">
        <circle id="bodyHead" cx="80" cy="30" r="24" fill="#eee" stroke="#555" />
        <rect id="bodyTorso" x="50" y="58" width="60" height="110" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyLeftArm" x="22" y="62" width="24" height="100" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyRightArm" x="114" y="62" width="24" height="100" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyLeftLeg" x="52" y="172" width="26" height="140" rx="10" fill="#eee" stroke="#555" />
        <rect id="bodyRightLeg" x="82" y="172" width="26" height="140" rx="10" fill="#eee" stroke="#555" />
    </svg>
</div>
<script type="text/javascript">
    // Marks the parts a body map field holds (the form passes its value: part names such as "head,leftArm").
    function SetupBodyParts(value, mode) {
        $.each((value || '').split(','), function (i, part) { if (part) $('#body' + part.charAt(0).toUpperCase() + part.substring(1)).attr('fill', '#d9534f'); });
    }
</script>
