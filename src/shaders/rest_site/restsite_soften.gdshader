shader_type canvas_item;

// Softens the rest site art: each pixel is mixed with a light blur of its neighbours
// sample_radius pixels away, sharpened a little, then scaled by brightness.
uniform float soften_amount : hint_range(0.0, 1.0) = 0.35;
uniform float sharpen_amount : hint_range(0.0, 1.0) = 0.08;
uniform float sample_radius = 1.6;
uniform float brightness = 1.0;

void fragment() {
	vec2 offset = TEXTURE_PIXEL_SIZE * sample_radius;
	vec4 center = texture(TEXTURE, UV);
	vec4 blur = (texture(TEXTURE, UV + vec2(offset.x, 0.0)) + texture(TEXTURE, UV - vec2(offset.x, 0.0))
		+ texture(TEXTURE, UV + vec2(0.0, offset.y)) + texture(TEXTURE, UV - vec2(0.0, offset.y))) * 0.25;
	vec4 color = mix(center, blur, soften_amount) + (center - blur) * sharpen_amount;
	COLOR = vec4(color.rgb * brightness, color.a);
}
